using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidRemoteLauncher.Tests
{
    // the service as Main creates it, shared by the tests: one tray icon and the stand-in's two displays
    public static class Server
    {
        public static readonly ControlService Service = new ControlService();

        public static Menu.MenuItemCollection TrayItems()
        {
            FieldInfo trayMenu = typeof(ControlService).GetField("trayMenu", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ContextMenu)trayMenu.GetValue(Service)).MenuItems;
        }

        public static MenuItem TrayItem(Menu.MenuItemCollection _items, string _text)
        {
            return _items.Cast<MenuItem>().Single(item => item.Text == _text);
        }

        // the display's mode as the display API reads it back
        public static string CurrentMode(string _deviceName)
        {
            WinApi.DEVMODE devMode;
            Assert.True(WinApi.User_32.EnumDisplaySettings(_deviceName, WinApi.User_32.ENUM_CURRENT_SETTINGS, out devMode));
            return new DeviceModeVideo(devMode).ToString();
        }

        // opens an editor from the tray, adds a row filled by _fill, saves; or removes the row named _removed
        public static void EditFromTray(string _menuText, Action<DataRow> _fill, string _removed = null)
        {
            TrayItem(TrayItems(), _menuText).PerformClick();
            EditorForm form = Application.OpenForms.OfType<EditorForm>().Last();
            DataGridView grid = form.Controls.OfType<DataGridView>().Single();
            DataTable table = (DataTable)grid.DataSource;
            List<Button> buttons = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToList();
            if (_removed == null)
            {
                buttons.Single(button => button.Text == "Add").PerformClick();
                _fill(table.Rows[table.Rows.Count - 1]);
            }
            else
            {
                grid.CurrentCell = grid.Rows[table.Rows.IndexOf(table.Select().Single(row => (string)row["name"] == _removed))].Cells[0];
                buttons.Single(button => button.Text == "Remove").PerformClick();
            }
            buttons.Single(button => button.Text == "Save").PerformClick();
            form.Close();
        }
    }
}
