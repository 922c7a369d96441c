// Stand-in for the host application's user at a file dialog: answers the next modal WinForms file
// dialog (Mono's FileDialog form) by typing a file name and pressing Open, or by pressing Cancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace InstrumentHost
{
    /// <summary>
    /// Answers the next file dialog shown on this thread, as a user would. Mono shows a file
    /// dialog as a modal form whose AcceptButton is Open and whose CancelButton is Cancel; its
    /// file-name box is the one editable ComboBox among the form's controls (the file-type box is
    /// a drop-down list). Mono refuses Open with a message box while the folder the dialog shows
    /// does not exist (it starts in the last folder it remembers, else the desktop), so the answer
    /// first types the file's folder (or its nearest existing parent) and presses Open, which goes
    /// to that folder.
    /// </summary>
    public static class DialogAnswer
    {
        /// <summary>The timer armed last; it is stopped when its dialog closes or another is armed.</summary>
        private static Timer armed;

        /// <summary>
        /// Arms a timer on the calling thread, which must be the thread that then shows the dialog.
        /// While the dialog's message loop runs, the timer finds the dialog form (the last open
        /// form) and answers it: with a file name it goes to the file's folder, then types the
        /// file's full path and presses Open; with null it presses Cancel. A message box the dialog
        /// raises is dismissed and the dialog cancelled, so the caller never waits forever.
        /// </summary>
        /// <param name="fileNameOrNull">The file to choose, or null to cancel.</param>
        public static void Answer(string fileNameOrNull)
        {
            Disarm();
            var toType = new Queue<string>();
            if (fileNameOrNull != null)
            {
                var fullPath = Path.GetFullPath(fileNameOrNull);
                var folder = Path.GetDirectoryName(fullPath);
                while (folder != null && !Directory.Exists(folder))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                if (folder != null)
                {
                    toType.Enqueue(folder);
                }

                toType.Enqueue(fullPath);
            }

            Form dialog = null;
            var cancelled = false;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var top = Application.OpenForms.Cast<Form>().LastOrDefault();
                dialog = dialog ?? top;
                if (dialog == null)
                {
                    return;
                }

                if (dialog.IsDisposed || !Application.OpenForms.Cast<Form>().Contains(dialog))
                {
                    Disarm();
                    return;
                }

                if (cancelled)
                {
                    return;
                }

                if (top != dialog)
                {
                    // The dialog refused what was typed: dismiss its message box and give up.
                    top.Close();
                    toType.Clear();
                }

                var fileNameBox = FindControls(dialog).OfType<ComboBox>().FirstOrDefault(box => box.DropDownStyle != ComboBoxStyle.DropDownList);
                if (toType.Count == 0 || fileNameBox == null || dialog.AcceptButton == null)
                {
                    cancelled = true;
                    Press(dialog, dialog.CancelButton);
                    return;
                }

                fileNameBox.Text = toType.Dequeue();
                Press(dialog, dialog.AcceptButton);
            };
            armed = timer;
            timer.Start();
        }

        /// <summary>Stops and releases the armed timer, if any.</summary>
        private static void Disarm()
        {
            armed?.Stop();
            armed?.Dispose();
            armed = null;
        }

        /// <summary>
        /// Presses a button of the form once the timer's tick has returned, so that the timer
        /// still ticks while a message box the press raises is shown; no button closes the form.
        /// </summary>
        private static void Press(Form form, IButtonControl button)
        {
            form.BeginInvoke(new Action(() =>
            {
                if (button != null)
                {
                    button.PerformClick();
                }
                else
                {
                    form.Close();
                }
            }));
        }

        /// <summary>Returns the controls of a control, recursively, parents first.</summary>
        private static IEnumerable<Control> FindControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in FindControls(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
