/*
 * Holds the Nancy request context and root path provider handed in at construction, exposing both
 * read-only through ICurrentContext.
 */
using Nancy;

namespace Dallanix
{
    public class CurrentContext : ICurrentContext
    {
        private NancyContext _context;
        private IRootPathProvider _rootPathProvider;
        public CurrentContext(NancyContext context, IRootPathProvider rootPathProvider)
        {
            _context = context;
            _rootPathProvider = rootPathProvider;
        }

        public NancyContext Context {
            get {
                return _context;
            }
        }

        public IRootPathProvider RootPathProvider {
            get {
                return _rootPathProvider;
            }
        }

    }
}
