/*
 * Hands out one TemplateTokenTagger per code document. The tagger is kept in the document's
 * property dictionary and built on first demand by a small factory that captures the document.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenTaggerProvider : TaggerProviderBase<TemplateTokenTagger>, ICodeDocumentTaggerProvider
	{
		public ITagger<T> GetTagger<T>(ICodeDocument document)
			where T : ITag
		{
			// A request for a tagger type that TemplateTokenTagger cannot be cast to gets null
			// instead of a tagger.
			if (!typeof(ITagger<T>).IsAssignableFrom(typeof(TemplateTokenTagger)))
				return null;

			TaggerFactory factory = new TaggerFactory(this, document);
			// The singleton key is typeof(ITagger<ITokenTag>) whatever T is, so every successful
			// request for the same document shares one tagger.
			return (ITagger<T>)document.Properties.GetOrCreateSingleton<TemplateTokenTagger>(typeof(ITagger<ITokenTag>), new PropertyDictionary.Creator<TemplateTokenTagger>(factory.CreateTagger));
		}

		public class TaggerFactory
		{
			private readonly ICodeDocument _documentValue;

			internal TaggerFactory(TemplateTokenTaggerProvider provider, ICodeDocument document)
			{
				_documentValue = document;
			}

			/// <summary>
			/// Invoked through the creator delegate only when the document does not yet hold a
			/// tagger under that key.
			/// </summary>
			public TemplateTokenTagger CreateTagger()
			{
				return new TemplateTokenTagger(_documentValue);
			}
		}
	}
}
