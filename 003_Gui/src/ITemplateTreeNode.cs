/// <summary>
/// Lets implementers refresh either as a whole or for a single file path.
/// </summary>
internal interface ITemplateTreeNode
{
	void Refresh();
	void Refresh(string filePath);
}
