/*
 * Tests small shared building blocks, each on its own: the configuration modules loaded from JSON
 * and read by type, a JSON save and load round trip, the CSV builder, a dialog's required-field
 * rule for its OK command, and the single-instance guard.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Aldatro.Common.Configuration;
using Aldatro.Common.Csv;
using Aldatro.Common.IO.Json;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Application.Model;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class FoundationTests
	{
		[Fact]
		public void ConfigurationModuleIsLoadedFromJsonAndReadByType()
		{
			using (var parts = new Parts())
			{
				var services = parts.Get<IConfigurationServices>();
				// Before any load, the module holds its default title.
				Assert.Equal("Aldatro Workbench", services.GetModule<ApplicationConfiguration>().Title);

				// An unknown module in the JSON does not fail the load.
				services.LoadAsync("{ \"name\": \"test\", \"modules\": { \"application\": { \"title\": \"Bench\" }, \"unknown\": {} } }").Wait();

				Assert.Equal("test", services.Name);
				Assert.Equal("Bench", services.GetModule<ApplicationConfiguration>().Title);
				// But looking the unknown module up by its id throws.
				Assert.Throws<KeyNotFoundException>(() => services.GetModuleById("unknown"));
			}
		}

		[Fact]
		public void JsonHelperSavesAndLoadsAnObject()
		{
			// A unique temporary folder, which the save has to create.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "value.json");
			JsonHelper.Save(new ApplicationConfiguration { Title = "Saved" }, path);

			Assert.Equal("Saved", JsonHelper.Load<ApplicationConfiguration>(path).Title);
			// Removes the folder and its file recursively.
			Directory.Delete(Path.GetDirectoryName(path), true);
		}

		[Fact]
		public void CsvBuilderWritesRowsWithItsSeparator()
		{
			var csv = new CsvBuilder(";").AddRow("a", 1).AddRow("b", 2).Build();

			// Every value, the last one too, is followed by the separator; TrimEnd drops the
			// trailing newline.
			Assert.Equal("a;1;" + Environment.NewLine + "b;2;", csv.TrimEnd());
		}

		[Fact]
		public void DialogOkStaysDisabledUntilTheRequiredFieldIsFilled()
		{
			var dialog = new NameDialog();
			// One field, from the one PresentableProperty.
			Assert.Single(dialog.Fields);
			Assert.False(dialog.OkCommand.CanExecute(null));

			dialog.Name = "Workspace";

			Assert.True(dialog.OkCommand.CanExecute(null));
		}

		[Fact]
		public void SingleInstanceGuardRefusesASecondHolder()
		{
			var name = "aldatro-test-" + Guid.NewGuid().ToString("N");
			using (var first = new SingleInstanceGuard(name, false))
			{
				Assert.True(first.IsFirstInstance);
				// The second guard is made on a pool thread while the first is still held.
				var second = System.Threading.Tasks.Task.Run(() =>
				{
					using (var guard = new SingleInstanceGuard(name, false))
						return guard.IsFirstInstance;
				}).Result;
				Assert.False(second);
			}
		}

		/// <summary>
		/// The IsRequired attribute on Name is what keeps OkCommand disabled while Name is empty.
		/// </summary>
		private class NameDialog : DialogViewModelBase
		{
			private string name;

			public NameDialog()
				: base("Name")
			{
			}

			[PresentableProperty("Name", IsRequired = true)]
			public string Name
			{
				get { return name; }
				set { SetPropertyBackingField(ref name, value); }
			}
		}
	}
}
