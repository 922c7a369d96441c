// Stand-in for the host application's user at a file dialog: answers the next modal WinForms file
// dialog (Mono's FileDialog form) by typing a file name and pressing Open, or by pressing Cancel.
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace InstrumentHost
{
    /// <summary>
    /// Answers the next file dialog shown on this thread, as a user would. Mono shows a file
    /// dialog as a modal form whose AcceptButton is Open and whose CancelButton is Cancel; its
    /// file-name box is the one editable ComboBox among the form's controls (the file-type box is
    /// a drop-down list).
    /// </summary>
    public static class DialogAnswer
    {
        /// <summary>The timer armed last; it is stopped when it answers or when another is armed.</summary>
        private static Timer armed;

        /// <summary>
        /// Arms a timer on the calling thread, which must be the thread that then shows the dialog.
        /// While the dialog's message loop runs, the timer finds the dialog form and answers it
        /// once: with a file name it types the file's full path into the file-name box and presses
        /// Open; with null it presses Cancel.
        /// </summary>
        /// <param name="fileNameOrNull">The file to choose, or null to cancel.</param>
        public static void Answer(string fileNameOrNull)
        {
            Disarm();
            var fullPath = fileNameOrNull == null ? null : Path.GetFullPath(fileNameOrNull);
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var form = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal);
                if (form == null)
                {
                    return;
                }

                Disarm();
                var fileNameBox = FindControls(form).OfType<ComboBox>().FirstOrDefault(box => box.DropDownStyle != ComboBoxStyle.DropDownList);
                if (fullPath != null && fileNameBox != null && form.AcceptButton != null)
                {
                    fileNameBox.Text = fullPath;
                    form.AcceptButton.PerformClick();
                }
                else if (form.CancelButton != null)
                {
                    form.CancelButton.PerformClick();
                }
                else
                {
                    form.Close();
                }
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

        /// <summary>Returns the controls of a control, recursively, parents first.</summary>
        private static System.Collections.Generic.IEnumerable<Control> FindControls(Control parent)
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
