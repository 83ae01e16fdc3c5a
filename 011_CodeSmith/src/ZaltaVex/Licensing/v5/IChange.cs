/*
 * Contract for objects that raise Changed and can be switched to read-only.
 */
namespace ZaltaVex.Licensing.v5
{
	internal interface IChange
	{
		event ChangeEventHandler Changed;
		void MakeReadOnly();
	}
}
