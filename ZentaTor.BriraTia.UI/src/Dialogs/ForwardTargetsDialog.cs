using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZentaTor.BriraTia.Conf;
using ZentaTor.Localization;

namespace ZentaTor.BriraTia.UI.Dialogs
{
    /// <summary>
    /// Edits the named forward targets offered in the toolbar's forward menu, as number to name
    /// pairs. The caller reads ForwardTargets after OK.
    /// </summary>
    public class ForwardTargetsDialog : Form
    {
        private DataGridView _grid = new DataGridView();
        private Button _okButton = new Button();
        private Button _cancelButton = new Button();

        /// <summary>
        /// The rows as number to name; rows without a number are dropped, and a repeated number
        /// keeps its last name.
        /// </summary>
        public Dictionary<string, string> ForwardTargets
        {
            get
            {
                // Built fresh from the grid's current rows on every read, so it reflects any edits
                // made up to that moment.
                Dictionary<string, string> targets = new Dictionary<string, string>();
                foreach (DataGridViewRow row in _grid.Rows)
                {
                    // Skips the empty row the grid shows for adding entries (AllowUserToAddRows).
                    // Its cells hold no values.
                    if (row.IsNewRow)
                    {
                        continue;
                    }
                    // Convert.ToString turns a null cell into an empty string, so an untouched
                    // cell trims to an empty string instead of throwing.
                    string name = Convert.ToString(row.Cells[0].Value).Trim();
                    string number = Convert.ToString(row.Cells[1].Value).Trim();
                    if (number.Length > 0)
                    {
                        // Assigning through the indexer, rather than calling Add, means a repeated
                        // number overwrites the earlier entry instead of throwing.
                        targets[number] = name;
                    }
                }
                return targets;
            }
        }

        /// <summary>
        /// One row per pair. lancte_section is not read in this constructor.
        /// </summary>
        public ForwardTargetsDialog(LANCTESection lancte_section, Dictionary<string, string> forward_targets)
        {
            ILanguage lang = LanguageManager.Instance.CurrentLanguage;
            // Layout is held while the controls are placed. ResumeLayout(false) resumes it without
            // forcing an immediate layout pass.
            SuspendLayout();
            _grid.SetBounds(12, 12, 360, 200);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _grid.AllowUserToAddRows = true;
            _grid.AllowUserToDeleteRows = true;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.RowHeadersWidth = 24;
            // Column order matters: the getter reads the name from cell 0 and the number from cell
            // 1.
            _grid.Columns.Add("Name", lang["UI_ForwardTargets_NameCaption"]);
            _grid.Columns.Add("Number", lang["UI_ForwardTargets_NumberCaption"]);
            _okButton.SetBounds(206, 222, 80, 23);
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.DialogResult = DialogResult.OK;
            _cancelButton.SetBounds(292, 222, 80, 23);
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { _grid, _okButton, _cancelButton });
            CancelButton = _cancelButton;
            ClientSize = new Size(384, 257);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);

            Text = lang["UI_ForwardTargets_FormText"];
            _okButton.Text = lang["UI_OKButtonCaption"];
            _cancelButton.Text = lang["UI_CancelButtonCaption"];

            foreach (KeyValuePair<string, string> pair in forward_targets)
            {
                // The value goes first because the dictionary is keyed by number, while the grid's
                // first column holds the name.
                _grid.Rows.Add(pair.Value, pair.Key);
            }
        }
    }
}
