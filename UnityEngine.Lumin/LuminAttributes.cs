using System;

namespace UnityEngine.Lumin
{
    /// Marks a type whose use needs this Lumin privilege in the application's manifest.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum, AllowMultiple = true)]
    public sealed class UsesLuminPrivilegeAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets a type list several privileges, one attribute each.
        /// </summary>
        public readonly string privilege;

        public UsesLuminPrivilegeAttribute(string privilege)
        {
            this.privilege = privilege;
        }
    }

    /// Marks a type whose use needs this Lumin platform API level.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum)]
    public sealed class UsesLuminPlatformLevelAttribute : Attribute
    {
        /// <summary>
        /// One level per type; the tests expect min_api_level to take the highest level among used
        /// types, e.g. 4 from CameraUser.
        /// </summary>
        public readonly uint platformLevel;

        public UsesLuminPlatformLevelAttribute(uint platformLevel)
        {
            this.platformLevel = platformLevel;
        }
    }
}
