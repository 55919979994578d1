namespace TwoWorldsProject {
	public partial class UIStartParameters {
		// Remote Config fetch attributes: no user or app attributes are sent.
		public struct userAttributes {
		}

		public struct appAttributes {
		}
	}
}
