/*
 * Orders simple conditions by the text a user would read. Sender and recipient values wrapped in
 * braces are looked up as user IDs and shown as "DisplayName (Name)"; all other values are
 * compared as stored.
 */
using System;
using System.Collections.Generic;
using BradaTro.CS;
using BradaTro.Ada.Services;
using BradaTro.Ada.Security;

/// <summary>
/// Compares simple conditions by their resolved value
/// </summary>
public class ValueComparer : IComparer<SimpleCondition>
{
   public int Compare(SimpleCondition x, SimpleCondition y)
	{
		string xValue = string.Empty;
		string yValue = string.Empty;
		// There is no cache, so each call can make up to two lookups.
		AdaInformation ai = new AdaInformation();
		using(AdaCallContext cctxt = AdaCallContext.Enter(false))
		{

			// For "{abc}" the braces are stripped and "abc" is looked up. Line breaks in the
			// result become spaces, and a failed lookup leaves the value empty, so it sorts before
			// any non-empty value.
			if ((x.Value.StartsWith("{")) && (x.Value.EndsWith("}")))
			{
				if (x.Property.CompareTo(PropertyType.Sender) == 0 || x.Property.CompareTo(PropertyType.Recipient) == 0)
				{
					try
					{
						BradaTro.Ada.Security.AdaIdentity userX = ai.GetUserByID(x.Value.Substring(1, x.Value.Length - 2));
						xValue = string.Format("{0} ({1})", userX.DisplayName, userX.Name);
						xValue = xValue.Replace('\r',' ');
						xValue = xValue.Replace('\n',' ');
					}
					catch (Exception)
					{}
				}
				else
				{
					xValue = x.Value;
				}
			}
			else
			{
				xValue = x.Value;
			}

			if ((y.Value.StartsWith("{")) && (y.Value.EndsWith("}")))
			{
				if (y.Property.CompareTo(PropertyType.Sender) == 0 || y.Property.CompareTo(PropertyType.Recipient) == 0)
				{
					try
					{
						BradaTro.Ada.Security.AdaIdentity userY = ai.GetUserByID(y.Value.Substring(1, y.Value.Length - 2));
						yValue = string.Format("{0} ({1})", userY.DisplayName, userY.Name);
						yValue = yValue.Replace('\r',' ');
						yValue = yValue.Replace('\n',' ');
					}
					catch (Exception)
					{}
				}
				else
				{
					yValue = y.Value;
				}
			}
			else
			{
				yValue = y.Value;
			}
		}

		// Equal strings give 0; otherwise the sign of the culture-sensitive CompareTo is returned
		// as 1 or -1.
		if (xValue == yValue)
		{
			return 0;
		}
		else if (xValue.CompareTo(yValue) > 0)
		{
			return 1;
		}
		else
		{
			return -1;
		}
	}
}
