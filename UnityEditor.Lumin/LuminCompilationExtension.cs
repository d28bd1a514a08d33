/*
 * Registers Lumin compilation support that keeps all default compilation behaviour unchanged.
 */
using UnityEditor.Modules;

namespace UnityEditor.Lumin
{
    internal class LuminCompilationExtension : DefaultCompilationExtension
    {
    }
}
