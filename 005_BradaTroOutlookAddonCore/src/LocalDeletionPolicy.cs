namespace BradaTro.Outlook.Addon.Core {
	/// <summary>
	/// A local deletion policy
	/// </summary>
	public class LocalDeletionPolicy {
		private DeletionPolicies deletionPolicy;
		private int deleteAfter;

		/// <summary>
		/// Gets or sets the current deletion policy
		/// </summary>
		public DeletionPolicies DeletionPolicy {
			get {
				return deletionPolicy;
			}
			set {
				// Not checked against DeleteAfter; any combination can be stored.
				deletionPolicy = value;
			}
		}

		/// <summary>
		/// Gets or sets the applied delete on value
		/// </summary>
		public int DeleteAfter {
			get {
				return deleteAfter;
			}
			set {
				// Any int, including zero or a negative value, is stored unchanged.
				deleteAfter = value;
			}
		}
	}
}
