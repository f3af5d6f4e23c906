/*
 * View model for the camera scanner screen; it accepts a logger, declares the property-change
 * event and keeps no state.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
	using Microsoft.Extensions.Logging;
	using System.ComponentModel;

	public class CameraScannerViewModel : INotifyPropertyChanged
	{
		public CameraScannerViewModel(ILogger<CameraScannerViewModel> logger)
		{
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
