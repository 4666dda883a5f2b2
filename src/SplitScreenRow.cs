/*
 * Builds one row of controls inside its own 600x36 panel: an enable checkbox, a title label, a
 * fixed camera label and a dropdown of source names, placed left to right.
 */
using System.Windows.Forms;

namespace SmartMixDirector
{
    public class SplitScreenRow
    {
        public Panel Panel { get; private set; }
        public CheckBox EnableCheckbox { get; private set; }
        public ComboBox SourceDropdown { get; private set; }

        /// <summary>
        /// Each control's Left is the previous control's Right plus 3 px, so a longer title pushes
        /// the dropdown further right. The dropdown sits 3 px higher to line up with the label
        /// text.
        /// </summary>
        public SplitScreenRow(string title, int index, string[] sourceOptions)
        {
            int horizontalPadding = 3;
            int dropdownWidth = 150;
            Panel = new Panel { Width = 600, Height = 36 };

            EnableCheckbox = new CheckBox { Checked = true, Left = 0, Top = 8, Width = 20 };
            var label = new Label
            {
                Text = title,
                AutoSize = true,
                Top = 8,
                Left = EnableCheckbox.Right + horizontalPadding
            };
            var connectLabel = new Label
            {
                Text = "→ Camera:",
                AutoSize = true,
                Top = 8,
                Left = label.Right + horizontalPadding
            };
            SourceDropdown = new ComboBox
            {
                Width = dropdownWidth,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Top = 5,
                Left = connectLabel.Right + horizontalPadding
            };
            SourceDropdown.Items.AddRange(sourceOptions);
            // An empty option list leaves nothing selected; otherwise the first option is
            // preselected.
            if (SourceDropdown.Items.Count > 0) SourceDropdown.SelectedIndex = 0;

            Panel.Controls.Add(EnableCheckbox);
            Panel.Controls.Add(label);
            Panel.Controls.Add(connectLabel);
            Panel.Controls.Add(SourceDropdown);
        }
    }
}
