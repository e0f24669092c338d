/*
 * Callback receiving a single string and returning nothing.
 */
namespace Aldatro.Common.Utils
{
	public delegate void AsciiTableDelegate(string s);
}
