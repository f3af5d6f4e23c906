/*
 * Pairs a code with its human-readable form, both set through the constructor.
 */
namespace Evribex.Tracking.Logistic.Transmissions {
	public class HSsccCode {
		public HSsccCode(string code, string humandCode) {
			this.Code = code;
			this.HumanCode = humandCode;
		}

		public string Code {
			get; set;
		}
		public string HumanCode {
			get; set;
		}
	}
}
