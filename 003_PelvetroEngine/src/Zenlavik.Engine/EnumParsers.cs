using System;

namespace Zenlavik.Engine
{
    // Reads and writes the MemberType of a member in its XML form (the "nodeType"/"MemberType" attribute).
    public static class EnumParsers
    {
        /// <summary>
        /// Parsing is case-sensitive. An unknown name throws ArgumentException and null throws
        /// ArgumentNullException; numeric strings are accepted too.
        /// </summary>
        public static MemberType ParseMemberType(string memberTypeName)
        {
            return Enum.Parse<MemberType>(memberTypeName);
        }

        public static string GetMemberTypeString(MemberType memberType)
        {
            return memberType.ToString();
        }
    }
}
