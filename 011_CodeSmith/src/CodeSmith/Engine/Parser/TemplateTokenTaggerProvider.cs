/*
 * Supplies one TemplateTokenTagger per code document, cached in the document's properties so
 * repeated requests share it.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenTaggerProvider : TaggerProviderBase<TemplateTokenTagger>, ICodeDocumentTaggerProvider
	{
		public class TaggerFactory
		{
			private readonly ICodeDocument _document;

			internal TaggerFactory(TemplateTokenTaggerProvider provider, ICodeDocument document)
			{
				_document = document;
			}

			public TemplateTokenTagger CreateTagger()
			{
				return new TemplateTokenTagger(_document);
			}
		}

		public ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag
		{
			// A tagger is returned only for tag types that TemplateTokenTagger can serve as; any
			// other T gets null.
			if (typeof(ITagger<T>).IsAssignableFrom(typeof(TemplateTokenTagger)))
			{
				var factory = new TaggerFactory(this, document);
				// The cache key is always ITagger<ITokenTag>, whatever T is, so every accepted T
				// shares one instance. CreateTagger runs only when no instance has been stored
				// yet.
				return (ITagger<T>)document.Properties.GetOrCreateSingleton(typeof(ITagger<ITokenTag>), new PropertyDictionary.Creator<TemplateTokenTagger>(factory.CreateTagger));
			}

			return null;
		}
	}
}
