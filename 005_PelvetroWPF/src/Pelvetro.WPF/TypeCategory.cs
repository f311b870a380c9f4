/*
 * Names three type categories; Object has value zero and is the enum's default.
 */
using System;

namespace Pelvetro.WPF
{
    public enum TypeCategory
    {
        Object,
        ExplicitType,
        GenericType,
    }
}
