/*
 * Shows a window that edits a copy of a DataTable in a grid. Add and Remove change only the copy.
 * Save commits any pending edit, replaces the source table's rows with the copy's, and writes the
 * source's whole DataSet to the given file. Closing without Save discards the changes.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace AndroidRemoteLauncher
{
    // editeur des commandes ou des favoris : la grille modifie une copie, Save la remet et ecrit le fichier
    public class EditorForm : Form
    {
        public EditorForm(string _title, DataTable _table, string _fileName)
        {
            DataTable editedTable = _table.Copy();
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // New rows come only from the Add button, not from a blank row in the grid.
            grid.AllowUserToAddRows = false;
            grid.DataSource = editedTable;
            // Remove uses this currency manager's current position to find the row to delete.
            CurrencyManager currencyManager = (CurrencyManager)BindingContext[editedTable];
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            addButton(buttons, "Add", delegate { editedTable.Rows.Add(); });
            addButton(buttons, "Remove", delegate
            {
                // The position is -1 when the table has no rows, so Remove then does nothing.
                if (currencyManager.Position >= 0)
                {
                    currencyManager.RemoveAt(currencyManager.Position);
                }
            });
            addButton(buttons, "Save", delegate
            {
                // Both calls push an open cell edit into its row before the rows are accepted and
                // copied.
                grid.EndEdit();
                currencyManager.EndCurrentEdit();
                editedTable.AcceptChanges();
                // Clearing first makes rows removed in the editor disappear from the source; a
                // merge alone would keep them.
                _table.Clear();
                _table.Merge(editedTable);
                // _table must belong to a DataSet, whose whole content is written.
                _table.DataSet.WriteXml(_fileName);
            });
            Text = _title;
            Width = 800;
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        private void addButton(FlowLayoutPanel _buttons, string _text, EventHandler _onClick)
        {
            Button button = new Button();
            button.Text = _text;
            button.Click += _onClick;
            _buttons.Controls.Add(button);
        }
    }
}
