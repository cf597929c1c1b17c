using System;

namespace AdvancedCollections
{
    /// <summary>
    /// Represents a method that defines a set of criteria and determines whether the specified object meets those criteria.
    /// </summary>
    public delegate Boolean BinaryPredicate<T>(T item1, T item2);
}
