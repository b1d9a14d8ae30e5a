using System.Windows;
using System.Windows.Input;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Takes the keyboard focus away from the controls when the user clicks the empty space
    /// ("grayspace") of a window, so that an edit in progress is committed.
    /// </summary>
    internal sealed class GrayspaceHelper
    {
        /// <summary>
        /// Created eagerly, so every window and controller shares one focus target.
        /// </summary>
        private static readonly GrayspaceHelper instance = new GrayspaceHelper();

        /// <summary>
        /// Null until RegisterFocusControl is called; ClearFocus then falls back to clearing
        /// keyboard focus.
        /// </summary>
        private IInputElement focusControl;

        private GrayspaceHelper()
        {
        }

        /// <summary>Gets the single instance.</summary>
        public static GrayspaceHelper Instance
        {
            get { return instance; }
        }

        /// <summary>Clears the focus when a mouse click on <paramref name="grayspace"/> is not handled by a control.</summary>
        public void RegisterGrayspace(UIElement grayspace)
        {
            // The AddHandler overload without handledEventsToo only runs for clicks that no
            // control has marked handled, so clicking a control keeps its focus.
            grayspace.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnGrayspaceMouseDown));
        }

        /// <summary>Stops watching <paramref name="grayspace"/>.</summary>
        public void UnregisterGrayspace(UIElement grayspace)
        {
            // A new delegate with the same target and method matches the one added in
            // RegisterGrayspace, so it is removed.
            grayspace.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnGrayspaceMouseDown));
        }

        /// <summary>Sets the element that takes the focus when it is cleared; null clears the keyboard focus instead.</summary>
        public void RegisterFocusControl(IInputElement control)
        {
            focusControl = control;
        }

        /// <summary>Moves the keyboard focus away from the control that has it.</summary>
        public void ClearFocus()
        {
            if (focusControl != null)
            {
                // Focus moves to the registered element rather than nowhere, so the control that
                // had it loses focus and commits its edit.
                Keyboard.Focus(focusControl);
            }
            else
            {
                Keyboard.ClearFocus();
            }
        }

        private void OnGrayspaceMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClearFocus();
        }
    }
}
