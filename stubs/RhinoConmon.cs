// Stand-in for the licence library (namespace RhinoConmon), whose licence server can't be had here.
// It always refuses: there is no key and no way past it.
using System;

namespace RhinoConmon
{
    public static class Validation
    {
        public static string[] Validate(string product) =>
            throw new UnauthorizedAccessException("授权服务器拒绝了 " + product);
    }
}
