using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// 列(カラム)を表す抽象クラス。
    /// Columns抽象クラス
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BuilderToken : IComparer<RegistryResolver>
    {
        /// <summary>
        /// Written only through NavigateCondition, so subclasses see every width change.
        /// </summary>
        protected float allocateSolution;

        /// <summary>
        /// 列名を取得。
        /// </summary>
        [JsonProperty]
        public string Name { get; set; }
        /// <summary>
        /// 列の型を取得。
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 列のヒントを取得。
        /// </summary>
        public string Hint { get; set; }
        /// <summary>
        /// 列のタイトルを取得。
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 列のメニュータイトルを取得。
        /// </summary>
        public string MenuCaption { get; set; }

        /// <summary>
        /// テキスト描画に利用する<see cref="TextMeasurer"/>オブジェクトを取得。
        /// </summary>
        public AssemblyHelper TextMeasurer { get; set; }

        /// <summary>
        /// 列の表示エリアを取得。
        /// </summary>
        public StreamList GridType { get; set; } = StreamList.uriPosition | StreamList.variableHeader;

        /// <summary>
        /// テキストの描画アライメントを取得。
        /// </summary>
        public ActivatorSet Align { get; set; }

        /// <summary>
        /// 可視/不可視状態を変更可能かどうかを表す値を取得。
        /// </summary>
        public bool CanChangeVisible { get; set; }
        /// <summary>
        /// 幅調整の優先度を取得。
        /// </summary>
        public float SizeAbility { get; set; }

        /// <summary>
        /// 列を可視化するかどうかを表す値を取得または設定。
        /// </summary>
        [JsonProperty]
        public bool Visible { get; set; }

        /// <summary>
        /// 列の配分割合を取得。
        /// </summary>
        [JsonProperty]
        public float AllocateSolution
        {
            get { return allocateSolution; }
            // Both code and JSON deserialization set the width through this virtual hook. Subclass
            // reactions therefore also run when saved settings are loaded.
            set { NavigateCondition(value); }
        }

        /// <summary>
        /// Derived columns override this to react to width changes. They must still store the width
        /// in allocateSolution.
        /// </summary>
        protected virtual void NavigateCondition(float width) { allocateSolution = width; }


        /// <summary>
        /// This column requires to specified modules's statistic names
        /// この列が必要とするモジュールの統計情報の一覧
        /// </summary>
        public string[] StatsNeeded { get; set; }

        /// <summary>
        /// Outline string to show this column
        /// この列に表示するための文字列
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public virtual string UpdateOutline(RegistryResolver host) { return ""; }

        /// <summary>
        /// Returns a copy of this column
        /// この列のコピーを作成する
        /// </summary>
        /// <returns></returns>
        public object RegisterPackage() 
        {
            // The copy is shallow. StatsNeeded, TextMeasurer and other reference members are
            // shared between the original and the copy.
            return (object)this.MemberwiseClone();
        }

        /// <summary>
        /// Used as the row comparer when the grid is sorted by this column.
        /// </summary>
        public abstract int Compare(RegistryResolver x, RegistryResolver y);
    }
}
