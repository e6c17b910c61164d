/*
 * Value type wrapping a 64-bit token; an implicit conversion from long lets fields be set as plain
 * numbers such as -1, while getting the long back needs ToInt64 or an explicit cast.
 */
using System;
using System.Globalization;

namespace BradaTro.Ada.Security;

[Serializable]
public struct AdaToken
{
    private long data;

    public AdaToken(long data)
    {
        this.data = data;
    }

    public override bool Equals(object obj)
    {
        // Only a boxed AdaToken can match; a boxed long with the same value does not.
        if (obj == null || obj.GetType() != typeof(AdaToken))
            return false;
        var input = (AdaToken)obj;

        return this.data == input.data;
    }

    public override int GetHashCode()
    {
        return data.GetHashCode();
    }

    public static bool operator ==(AdaToken token1, AdaToken token2)
    {
        return token1.Equals(token2);
    }

    public static bool operator !=(AdaToken token1, AdaToken token2)
    {
        return !token1.Equals(token2);
    }

    public static implicit operator AdaToken(long value)
    {
        return new AdaToken(value);
    }

    public static AdaToken FromInt64(long value)
    {
        return new AdaToken(value);
    }

    public override string ToString()
    {
        // Invariant culture keeps the text the same under every locale, so -1 prints as "-1".
        return this.data.ToString(CultureInfo.InvariantCulture);
    }

    public long ToInt64()
    {
        return this.data;
    }

    public static explicit operator long(AdaToken value)
    {
        return value.data;
    }
}
