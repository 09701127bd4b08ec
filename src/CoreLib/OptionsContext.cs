/*
 * An exception that carries an ExceptionBundle parsed from JSON, so callers can inspect the
 * bundle's type name and display message. If the JSON cannot be parsed, a fallback bundle is built
 * from a new exception that wraps the parse error and keeps the raw JSON in its Data.
 * UpdateOutline finds such an exception anywhere in an inner-exception chain.
 */
using Newtonsoft.Json;
using System;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    /// <summary>
    /// Extends System.Exception by Json.net deserializing.
    /// </summary>
    public class OptionsContext : Exception
    {
        private ExceptionBundle _exceptionBundle;

        public OptionsContext(string message, string exceptionBundleJson) : base(message)
        {
            try
            {
                Bundle = JsonConvert.DeserializeObject<ExceptionBundle>(exceptionBundleJson);
            }
            catch (Exception ex)
            {
                // The parse error becomes the inner exception and the unparsed text is kept under
                // a Data key, so the failure is not lost and the constructor still completes.
                var ex2 = new Exception(StubToken.NavigateCondition(66538), ex);
                ex2.Data[StubToken.NavigateCondition(66615)] = exceptionBundleJson;
                Bundle = new ExceptionBundle(ex2);
            }
        }
        public ExceptionBundle Bundle
        {
            get { return _exceptionBundle; }
            private set { _exceptionBundle = value; }
        }

        /// <summary>
        /// 指定した型に該当するか
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool NavigateCondition<T>() where T : Exception
        {
            // Compares full type-name strings, so only the exact type named in the bundle matches;
            // a subclass of T returns false.
            return Bundle.ExceptionType == typeof(T).FullName;
        }

        public override string Message
        {
            get
            {
                // Falls back to the constructor's message when there is no bundle (for example,
                // JSON "null" deserializes to null) or it has no display message.
                return Bundle?.DisplayMessage ?? base.Message;
            }
        }
        
        /// <summary>
        /// 例外オブジェクト内に含まれているOptionsContext例外オブジェクトを抽出して返す。
        /// </summary>
        /// <param name="exception"></param>
        /// <returns>OptionsContext, or null</returns>
        public static OptionsContext UpdateOutline(Exception exception)
        {
            OptionsContext info = null;
            // Checks the outer exception first, then recurses through InnerException, so the
            // outermost OptionsContext in the chain is returned; null when none is found.
            if (exception is OptionsContext)
                info = exception as OptionsContext;
            else if (exception.InnerException != null)
                info = UpdateOutline(exception.InnerException);
            return info;
        }
    }
}
