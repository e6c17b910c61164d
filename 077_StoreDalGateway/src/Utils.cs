/*
 * Turns access tokens into the comma-separated text sent as a hash list, either all of them or one
 * page.
 */
using System;
using System.Text;
using BradaTro.Ada.Security;


namespace Store.Dal.Gateway
{
    internal class Utils
    {
        /// <summary>
        /// Joins each token's ToString with commas, leaving no trailing comma. An empty array gives
        /// an empty string.
        /// </summary>
        public static string TokensToHashList(AdaToken[] tokens)
        {
            StringBuilder sb = new StringBuilder();

            foreach (AdaToken token in tokens)
            {
                if (sb.Length > 0)
                    sb.Append(',');

                sb.Append(token.ToString());
            }

            return sb.ToString();
        }

        public static string TokensToHashList(AdaToken[] tokens, int pageNumber, int pageSize)
        {
            // Pages are zero-based. With 5 tokens and pageSize 2, page 2 yields only tokens[4],
            // and page 3 returns empty here.
            if ((pageSize * pageNumber) >= tokens.Length) return string.Empty;

            StringBuilder sb = new StringBuilder();

            int start = pageNumber * pageSize;
            for (int i = start; (i < tokens.Length && i < (start + pageSize)); i++)
            {
                sb.AppendFormat("{0},", tokens[i].ToString());
            }

            return sb.ToString().TrimEnd(new char[] { ',' });
        }
    }
}
