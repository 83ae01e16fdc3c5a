/*
 * Shows the stored data sources in an editable grid and saves every complete row when OK is
 * clicked. The grid starts from DataSourceManager.DataSources. OK's Click handler saves before the
 * button's OK result closes a modal form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SchemaExplorer;

namespace CodeSmith.VisualStudio.Package
{
	/// <summary>
	/// The stored data sources: a row each (name, schema provider, connection string), added,
	/// changed and removed in the grid; OK saves them.
	/// </summary>
	public class DataSourcesDialog : Form
	{
		private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

		public DataSourcesDialog()
		{
			List<DataSource> sources = DataSourceManager.DataSources;
			var providers = new DataGridViewComboBoxColumn { HeaderText = "Provider" };
			// The provider choices join the providers found with those the stored sources already
			// use, without duplicates, so a source whose provider is not found still has its value
			// among the combo box items.
			providers.Items.AddRange(DataSourceManager.FindProviders().Select(p => p.TypeName).Union(sources.Select(s => s.Provider.TypeName)).Cast<object>().ToArray());
			_grid.Columns.Add("Name", "Name");
			_grid.Columns.Add(providers);
			_grid.Columns.Add("ConnectionString", "Connection String");
			foreach (DataSource source in sources)
				_grid.Rows.Add(source.Name, source.Provider.TypeName, source.ConnectionString);

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			ok.Click += delegate { DataSourceManager.Save(Rows()); };
			Controls.Add(_grid);
			Controls.Add(ok);
			Text = "Manage Data Sources";
			ClientSize = new System.Drawing.Size(640, 320);
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			ShowInTaskbar = false;
		}

		/// <summary>The rows with a name and a provider.</summary>
		private IEnumerable<DataSource> Rows()
		{
			// Rows without a name or a provider are dropped, and a missing connection string stays
			// null; the list is built at once, before the dialog closes.
			return _grid.Rows.Cast<DataGridViewRow>()
				.Where(row => !row.IsNewRow && !string.IsNullOrEmpty(row.Cells[0].Value as string) && row.Cells[1].Value != null)
				.Select(row => new DataSource((string)row.Cells[0].Value, new SchemaProvider((string)row.Cells[1].Value), row.Cells[2].Value as string))
				.ToList();
		}
	}
}
