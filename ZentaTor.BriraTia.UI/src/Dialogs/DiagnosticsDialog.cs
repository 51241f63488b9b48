using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.Utils.Diagnostics;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Shows the host's service tree with each service's state and recent errors, and exports it
    /// together with the machine report of DiagnosticsExportModule to a text file.
    /// </summary>
    public class DiagnosticsDialog : Form
    {
        private IPhoneStarHost _host;
        private TextBox _report = new TextBox();
        private Button _exportButton = new Button();
        private Button _closeButton = new Button();

        private static void _describeNode(IServiceDependencyTree node, int depth, StringBuilder text)
        {
            // Four spaces per level, so depth 2 indents 8. Error lines get two more spaces.
            string indent = new string(' ', depth * 4);
            // When a node has no service instance, its service type's name is shown instead.
            string name = node.Application.Service != null ?
                node.Application.Service.InternalServiceName : node.Application.ServiceType.ToString();
            text.AppendFormat("{0}{1}: {2}", indent, name, node.CurrentState);
            if (node.Application.Service != null)
            {
                text.AppendFormat(" ({0}, {1})", node.Application.Service.Status, node.Application.Service.APIState);
            }
            text.Append("\r\n");
            foreach (DependencyNodeError error in node.ErrorStack.ToArray())
            {
                text.AppendFormat("{0}  ! {1}", indent, error.ErrorClass);
                if (error.Error != null)
                {
                    text.Append(": " + error.Error.Message);
                }
                text.Append("\r\n");
            }
            // Depth first: each child's whole subtree is written before the next child.
            foreach (IServiceDependencyTree child in node.ChildNodes)
            {
                _describeNode(child, depth + 1, text);
            }
        }

        private string _describeServices()
        {
            StringBuilder text = new StringBuilder();
            text.Append("Services\r\n========\r\n");
            // With no root node, the report holds only the heading.
            if (_host.RootNode != null)
            {
                _describeNode(_host.RootNode, 0, text);
            }
            return text.ToString();
        }

        private void _exportButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // Entries come in description|pattern pairs, so the second pair offers "*.*"
                // showing "*.*".
                dialog.Filter = "Text (*.txt)|*.txt|*.*|*.*";
                dialog.FileName = "InTouchDiagnostics.txt";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _export(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Writes the report: the assemblies of the host and what they reference, the service
        /// tree as shown, then the loaded modules and running processes.
        /// </summary>
        private void _export(string file_name)
        {
            DiagnosticsExportModule module = new DiagnosticsExportModule(_host.GetType());
            // The exported tree is the text as it was built when the dialog opened, not a fresh
            // reading.
            module.CustomData = _report.Text;
            module.Export(file_name);
        }

        public DiagnosticsDialog(IPhoneStarHost host)
        {
            _host = host;
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            SuspendLayout();
            _report.SetBounds(12, 12, 460, 300);
            // Anchored on all sides, so the report grows with the form and the buttons follow its
            // bottom corners.
            _report.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _report.Multiline = true;
            _report.ReadOnly = true;
            _report.ScrollBars = ScrollBars.Both;
            _report.WordWrap = false;
            _report.Font = new Font(FontFamily.GenericMonospace, 8.25F);
            _exportButton.SetBounds(12, 322, 100, 23);
            _exportButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _closeButton.SetBounds(372, 322, 100, 23);
            _closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _closeButton.DialogResult = DialogResult.OK;
            Controls.AddRange(new Control[] { _report, _exportButton, _closeButton });
            // Esc closes the dialog the same way as Close.
            CancelButton = _closeButton;
            ClientSize = new Size(484, 357);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);

            // TrimEnd drops trailing dots, so a caption such as "Diagnostics..." becomes
            // "Diagnostics".
            Text = lang["UI_AboutDialogDiagnosticsCaption"].TrimEnd('.');
            _exportButton.Text = lang["UI_DiagnosticDialogExportCaption"];
            _closeButton.Text = lang["UI_CloseButtonCaption"];
            _exportButton.Click += new EventHandler(_exportButton_Click);

            // Built once here, so state changes after opening are not shown.
            _report.Text = _describeServices();
        }
    }
}
