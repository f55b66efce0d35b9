/*
 * Disables and re-enables WPF elements around work, saving the focused element when the element is
 * disabled and restoring focus when it is enabled again. ChangeIsEnabled drives the cycle.
 * SetElementFocused records focus in a static dictionary keyed by the element's hash code, and
 * RecoveryFocus reads and then removes that entry. SetFocus is reached when the restored focus
 * lands on a DataGrid.
 */
namespace BRAVITRA.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public static class ElementExtension
    {

        #region Variables

        /// <summary>
        /// A process-wide map from element hash code to [focused element, preferred child]. It is
        /// created lazily.
        /// </summary>
        private static Dictionary<int, IInputElement[]> elementsFocused;

        #endregion

        #region Methods

        /// <summary>
        /// Toggles IsEnabled. Call it once to disable the element and again to enable it.
        /// </summary>
        public static void ChangeIsEnabled(this UIElement element, bool showWaitCursor = false, bool forceRecoveryFocus = false)
        {
            if (element.IsEnabled)
            {
                // Focus must be recorded before the element is disabled, because disabling it may
                // move keyboard focus away.
                SetElementFocused(element.GetHashCode());

                element.IsEnabled = false;
                if (showWaitCursor)
                    Mouse.OverrideCursor = Cursors.AppStarting;
            }
            else if (!element.IsEnabled)
            {
                element.IsEnabled = true;
                // The override cursor is cleared on every re-enable, even if showWaitCursor was
                // false when the element was disabled.
                Mouse.OverrideCursor = null;

                // Focus is restored only when nothing holds focus, or when forceRecoveryFocus is
                // set. The non-short-circuit | evaluates both operands.
                if (Keyboard.FocusedElement == null | forceRecoveryFocus)
                    element.RecoveryFocus();
            }
        }

        /// <summary>
        /// elementSon goes into slot 1. ChangeIsEnabled passes none, so recovery falls back to slot
        /// 0.
        /// </summary>
        private static void SetElementFocused(int hashCode, IInputElement elementSon = null)
        {
            if (elementsFocused == null)
                elementsFocused = new Dictionary<int, IInputElement[]>();

            // An existing entry is kept. A second disable before recovery does not overwrite the
            // first saved focus.
            if (!elementsFocused.Any(x => x.Key == hashCode))
                elementsFocused.Add(hashCode, new IInputElement[2]
                {
                        Keyboard.FocusedElement,
                        elementSon
                });

            // The child is focused only when nothing else has focus.
            if (Keyboard.FocusedElement == null && elementSon != null)
                Keyboard.Focus(elementSon);
        }

        /// <summary>
        /// Does nothing when no entry exists for this element.
        /// </summary>
        public static void RecoveryFocus(this UIElement element)
        {
            if (elementsFocused == null)
                elementsFocused = new Dictionary<int, IInputElement[]>();

            int identity = element.GetHashCode();

            if (elementsFocused.Any(a => a.Key == identity))
            {
                Keyboard.ClearFocus();
                // Prefers the saved child; otherwise uses the element that had focus when the
                // element was disabled.
                Keyboard.Focus(elementsFocused[identity][1] ?? elementsFocused[identity][0]);

                // If neither saved target can take focus, the element itself is focused instead.
                if (Keyboard.FocusedElement == null)
                    Keyboard.Focus(element);

                if (Keyboard.FocusedElement is DataGrid)
                    (Keyboard.FocusedElement as DataGrid).SetFocus();

                // Removing the entry lets the next disable record fresh focus.
                elementsFocused.Remove(identity);
            }
        }

        /// <summary>
        /// Ge focus in DataGrid and row selected plus 1
        /// </summary>
        /// <param name="element">Element to get focus.</param>
        /// <param name="jump">To jump next row</param>
        public static void SetFocus(this DataGrid element, int jump = 1)
        {
            // Queued at ApplicationIdle priority, so it runs after pending layout and render work.
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
            {
                Keyboard.ClearFocus();
                Keyboard.Focus(element);

                if (jump > 0)
                {
                    // With no selection, row 0 is selected first.
                    if (element.SelectedIndex == -1)
                        element.SelectedIndex = 0;

                    // ContainerFromIndex returns null for a row that has not been generated. The
                    // ?. on the move then makes each step a no-op.
                    var row = (DataGridRow)element.ItemContainerGenerator.ContainerFromIndex(element.SelectedIndex);

                    // Example: jump 2 sends two Next traversals from the selected row.
                    for (int i = 0; i < jump; i++)
                    {
                        row?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
        }


        #endregion
    }
}
