namespace CoreLib {
	internal sealed class DriveOptions {
		/// <summary>
		/// A direct cast throws InvalidCastException when the object has another type.
		/// </summary>
		internal static OptionsTree NavigateCondition(object captionInstance) {
			return (OptionsTree)captionInstance;
		}
	}
}
