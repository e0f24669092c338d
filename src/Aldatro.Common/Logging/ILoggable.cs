/*
 * Empty marker interface implemented by classes that log, such as ConfigurationServices and
 * Container.
 */
namespace Aldatro.Common.Logging
{
	public interface ILoggable
	{}
}
