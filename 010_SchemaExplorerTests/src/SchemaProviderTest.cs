using System.Linq;

using NUnit.Framework;

namespace SchemaExplorer.Tests
{
	[TestFixture]
	public class SchemaProviderTest
	{
		[Test]
		public void ListProviders()
		{
			var providers = DataSourceManager.GetProviders();

			Assert.IsNotNull(providers);
		}

		[Test]
		public void FindProviders()
		{
			var providers = DataSourceManager.FindProviders().ToList();
			
			Assert.IsNotNull(providers);
		}

		[Test]
		public void DataSourceProvider()
		{
			// Built from an assembly-qualified type name. DisplayName is expected to be only the
			// bare class name.
			var provider = new SchemaProvider("SchemaExplorer.SqlSchemaProvider, SchemaExplorer.SqlSchemaProvider, Version=6.0.0.0, Culture=neutral, PublicKeyToken=9fd61cdb91609a7a");

			Assert.IsNotNull(provider);
			Assert.AreEqual("SqlSchemaProvider", provider.DisplayName);
		}
	}
}
