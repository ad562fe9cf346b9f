/*
 * Exposes the current Nancy request context and its root path provider.
 */
using Nancy;

namespace Dallanix{
	public interface ICurrentContext{
		NancyContext Context { get; }
		IRootPathProvider RootPathProvider { get; }
	}
}
