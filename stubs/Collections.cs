// Stand-in for the maker's collection types: plain lists.
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Collections
{
    public class CustomList<T> : List<T> { }

    public class PagedList<T> : List<T> { }

    public class EntityList<T> : List<T> { }
}
