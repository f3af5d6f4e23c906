/*
 * Defines two back-navigation states. Every alias shares one of their values, so comparing with
 * Disabled or Enabled matches every alias.
 */
namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    public enum GoBackBehaviour
    {
        /// <summary>
        /// Disabled is 0, so an unset GoBackBehaviour means no going back.
        /// </summary>
        Disabled,
        Enabled,

        // The pages' own names for the two behaviours.
        CannotGoBack = Disabled,
        None = Disabled,
        AlwaysPrompt = Enabled,
        Back = Enabled,
        ClearAndGoBack = Enabled,
        ConfirmAndGoBack = Enabled,
        ConfirmExit = Enabled,
        EditableEntry = Enabled,
        ForceBackToList = Enabled,
        GoBack = Enabled,
        GoBackward = Enabled,
        GoCalendar = Enabled,
        GoHome = Enabled,
        ModalPage = Enabled,
        NavigateBack = Enabled,
        OverrideBehaviour = Enabled,
        PopThisView = Enabled,
        UseNavigationStack = Enabled
    }
}
