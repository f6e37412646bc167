// Stand-in for the platform library NovelQCGeneralControl: the QC value table, a titled two-column table
// (display name, value) whose rows come from an XML template: <Row Key="…" DisplayName="…" Hidden="true"/>.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    /// <summary>
    /// Shows a bold title above a two-column grid. LoadTableDataTemplateFile clears the grid and
    /// rebuilds it from the XML Row elements, keyed by Key. SetTableParam, SetValueData and
    /// HideValueData only change cells of keys and columns already loaded, and skip unknown ones
    /// without error.
    /// </summary>
    public class NovelQCValueTablePanel : UserControl
    {
        private static readonly string[] s_columns = { "DisplayName", "ContentValue" };
        private readonly TextBlock m_title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
        private readonly Grid m_table = new Grid();
        private readonly Dictionary<string, Dictionary<string, TextBlock>> m_rows = new Dictionary<string, Dictionary<string, TextBlock>>();

        public NovelQCValueTablePanel()
        {
            m_table.ColumnDefinitions.Add(new ColumnDefinition());
            m_table.ColumnDefinitions.Add(new ColumnDefinition());
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_title, Dock.Top);
            panel.Children.Add(m_title);
            panel.Children.Add(m_table);
            Content = panel;
        }

        public string QCValueTableDisplayName
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }

        public void LoadTableDataTemplateFile(string path)
        {
            m_table.Children.Clear();
            m_table.RowDefinitions.Clear();
            m_rows.Clear();
            foreach (XElement row in XDocument.Load(path).Root.Elements("Row"))
            {
                Dictionary<string, TextBlock> cells = new Dictionary<string, TextBlock>();
                m_table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int column = 0; column < s_columns.Length; column++)
                {
                    TextBlock cell = new TextBlock { Text = (string)row.Attribute(s_columns[column]) ?? "", Margin = new Thickness(4, 2, 4, 2) };
                    Grid.SetRow(cell, m_table.RowDefinitions.Count - 1);
                    Grid.SetColumn(cell, column);
                    m_table.Children.Add(cell);
                    cells[s_columns[column]] = cell;
                }
                string key = (string)row.Attribute("Key");
                m_rows[key] = cells;
                HideValueData(key, (bool?)row.Attribute("Hidden") == true);
            }
        }

        public void SetTableParam(string key, string column, string value)
        {
            if (m_rows.TryGetValue(key, out Dictionary<string, TextBlock> cells) && cells.TryGetValue(column, out TextBlock cell))
            {
                cell.Text = value;
            }
        }

        public void SetValueData(string key, string value)
        {
            SetTableParam(key, "ContentValue", value);
        }

        public void HideValueData(string key, bool hide)
        {
            if (m_rows.TryGetValue(key, out Dictionary<string, TextBlock> cells))
            {
                foreach (TextBlock cell in cells.Values)
                {
                    cell.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
