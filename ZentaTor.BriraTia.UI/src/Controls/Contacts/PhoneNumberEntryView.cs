/*
 * Shows a labelled phone number as "Label: Value" and, in edit mode, puts a phone-number text box
 * to the right of the label in place of the value. Edit mode lasts exactly as long as that text
 * box exists: toggling either creates, fills, focuses and selects it, or removes it. Each repaint
 * rebuilds Text and lays out the box. Return or losing focus writes the box's trimmed text to
 * FieldText and raises FieldTextEdited when it differed. Escape leaves edit mode with no change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.ComponentModel;

namespace ZentaTor.BriraTia.UI.Controls.Contacts
{
    public class PhoneNumberEntryView : EntryView
    {
        private string _fieldLabel;
        private string _fieldText;
        private PhoneNumberTextBox _editBox;
        private System.ComponentModel.IContainer components;

        protected override void OnPaint(PaintEventArgs e)
        {
            // Text is rebuilt on every paint from FieldLabel and FieldText, so changing those
            // invalidating properties is how the caption changes. In edit mode only the label and
            // colon are shown.
            Text = EditMode ? FieldLabel + ":" : string.Format("{0}: {1}", FieldLabel, FieldText);

            EnableHilightOnHover = !EditMode;

            if (EditMode)
            {
                SizeF labelSize = e.Graphics.MeasureString(this.Text, this.Font);
                // The box starts after the measured label plus twice the left padding. With
                // Padding.Left 3 and a label 40.2 pixels wide, the indent is 6 + 41 = 47, and the
                // box width is the client width minus 47 and Padding.Right.
                int indent = (Padding.Left * 2) + (int)Math.Ceiling(labelSize.Width);
                _editBox.SetBounds(indent,
                    ClientRectangle.Top + Padding.Top,
                    (ClientRectangle.Width - (indent + Padding.Right)),
                    (ClientRectangle.Height - (Padding.Top + Padding.Bottom)));
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Leaving the whole view while editing commits the edit, just as leaving the box itself
        /// does.
        /// </summary>
        private void EditableEntryView_Leave(object sender, EventArgs e)
        {
            if (EditMode)
            {
                _commitEdit();
            }
        }

        private void _editBox_Leave(object sender, EventArgs e)
        {
            if (EditMode)
            {
                _commitEdit();
            }
        }

        private void _editBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    _cancelEdit();
                    // Marking the key handled stops Escape and Return from being processed further
                    // once the box is gone.
                    e.Handled = true;
                    break;
                case Keys.Return:
                    _commitEdit();
                    e.Handled = true;
                    break;
            }
        }

        private void _cancelEdit()
        {
            EditMode = false;
        }

        private void _commitEdit()
        {
            // The comparison uses the untrimmed text. A box holding "555 " against a stored "555"
            // counts as changed, so "555" is stored again and FieldTextEdited is raised.
            if (_editBox.Text != FieldText && _editBox.Text != null)
            {
                FieldText = _editBox.Text.Trim();
                OnFieldTextEdited();
            }
            // Edit mode ends whether or not the value changed.
            EditMode = false;
        }

        private void _toggleEditMode()
        {

            if (_editBox == null)
            {
                _editBox = new PhoneNumberTextBox();
                _editBox.DisplayedInOutlookMainWindow = true;
                _editBox.AllowNonNumerics = true;
                _editBox.AllowSpaces = true;
                _editBox.Leave += new EventHandler(_editBox_Leave);
                _editBox.KeyDown += new KeyEventHandler(_editBox_KeyDown);
                _editBox.Text = FieldText;
                Controls.Add(_editBox);
                ActiveControl = _editBox;
                _editBox.SelectAll();
            }
            else
            {
                // The field is cleared before removal, so any Leave raised while the box is
                // removed finds EditMode false and does not commit again.
                TextBox toDelete = _editBox;
                _editBox = null;
                Controls.Remove(toDelete);
            }

            // The repaint rebuilds Text and, in edit mode, sizes the new box.
            Invalidate();
        }

        protected void OnFieldTextEdited()
        {
            if (FieldTextEdited != null)
                FieldTextEdited(this, EventArgs.Empty);
        }

        public bool EditMode
        {
            get
            {
                return _editBox != null;
            }
            set
            {
                // Only a change of state toggles, so setting the current value does nothing.
                if (value != EditMode)
                {
                    _toggleEditMode();
                }
            }
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always), System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Bindable(true)]
        public virtual string FieldText
        {
            get { return _fieldText; }
            set
            {
                if (_fieldText != value)
                {
                    _fieldText = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), System.ComponentModel.EditorBrowsable(EditorBrowsableState.Always)]
        public virtual string FieldLabel
        {
            get { return _fieldLabel; }
            set
            {
                if (_fieldLabel != value)
                {
                    _fieldLabel = value;
                    Invalidate();
                }
            }
        }


        public event EventHandler FieldTextEdited;

        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PhoneNumberEntryView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.MaximumSize = new System.Drawing.Size(0, 20);
            this.MinimumSize = new System.Drawing.Size(210, 20);
            this.Name = "PhoneNumberEntryView";
            this.Size = new System.Drawing.Size(210, 20);
            this.Leave += new System.EventHandler(this.EditableEntryView_Leave);
            this.ResumeLayout(false);

        }
    }
}
