/*
 * Only `using Microsoft.Xna.Framework.Storage;` lines name this namespace (saving goes through
 * EasyStorage); a namespace exists for them only if it holds a type.
 */
namespace Microsoft.Xna.Framework.Storage
{
    internal static class StorageNamespace
    {
    }
}
