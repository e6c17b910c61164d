using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;

namespace dtSearch.Engine
{
	/// <summary>
	/// Turns a dtSearch request into a Lucene query. Understood:
	/// words and "quoted phrases" (plain words side by side also form a phrase), * and ? wildcards,
	/// the connectors and, or, not, and not, andany, w/N, to and contains under the names
	/// Options.BooleanConnectors gives them (e.g. __and), "field contains (...)", xfirstword (every
	/// document), mail(address), and xfilter(word "field::low~~high" ...), a range over a field's
	/// whole value compared as text (several word items inside one xfilter must all hold; an empty
	/// xfilter() matches nothing). A request that starts with a connector (as "__and __not x")
	/// reads as if the connector were not there, "not" staying a negation.
	/// </summary>
	internal sealed class QueryTranslator
	{
		private enum Kind { Word, Phrase, Open, Close, End }

		private sealed class Token
		{
			internal Kind Kind;
			internal string Text;
			internal Token(Kind kind, string text) { Kind = kind; Text = text; }
		}

		private const string And = "and";
		private const string Or = "or";
		private const string Not = "not";
		private const string Contains = "contains";
		private const string Within = "w/";
		private const string To = "to";
		private const string AndAny = "andany";

		private static readonly string[] Canonical = { And, Or, Not, Contains, Within, To, AndAny };
		private static readonly Regex ConnectorPattern = new Regex(@"\{\s*([^=}]+?)\s*=\s*([^}]+?)\s*\}", RegexOptions.Compiled);

		private readonly Analyzer analyzer;
		private readonly Dictionary<string, string> connectors;
		private List<Token> tokens;
		private int pos;

		internal QueryTranslator(Analyzer analyzer, string booleanConnectors)
		{
			this.analyzer = analyzer;
			connectors = ReadConnectors(booleanConnectors);
		}

		/// <summary>
		/// "{__and=and}{__or=or}" renames the connectors; without it they have their plain names.
		/// </summary>
		private static Dictionary<string, string> ReadConnectors(string spec)
		{
			Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!String.IsNullOrEmpty(spec))
			{
				foreach (Match m in ConnectorPattern.Matches(spec))
				{
					string meaning = m.Groups[2].Value.ToLowerInvariant();
					if (Array.IndexOf(Canonical, meaning) >= 0)
					{
						map[m.Groups[1].Value] = meaning;
					}
				}
			}
			if (map.Count == 0)
			{
				foreach (string c in Canonical)
				{
					map[c] = c;
				}
			}
			return map;
		}

		/// <summary>
		/// The Lucene query for a request; null when the request is empty.
		/// </summary>
		internal Query Translate(string request, bool allowEmpty)
		{
			if (request == null || request.Trim().Length == 0)
			{
				if (allowEmpty)
				{
					return null;
				}
				throw new QuerySyntaxException("Empty search request");
			}
			tokens = Tokenize(request);
			pos = 0;
			Query q = ParseOr(null, false);
			if (Peek().Kind != Kind.End)
			{
				throw new QuerySyntaxException("Unexpected '" + Peek().Text + "' in the search request");
			}
			return q ?? new BooleanQuery();
		}

		#region tokens

		private static List<Token> Tokenize(string text)
		{
			List<Token> list = new List<Token>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (Char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '(')
				{
					list.Add(new Token(Kind.Open, "("));
					i++;
				}
				else if (c == ')')
				{
					list.Add(new Token(Kind.Close, ")"));
					i++;
				}
				else if (c == '"')
				{
					int end = text.IndexOf('"', i + 1);
					if (end < 0)
					{
						throw new QuerySyntaxException("Unterminated phrase in the search request");
					}
					list.Add(new Token(Kind.Phrase, text.Substring(i + 1, end - i - 1)));
					i = end + 1;
				}
				else
				{
					int start = i;
					while (i < text.Length && !Char.IsWhiteSpace(text[i]) && text[i] != '(' && text[i] != ')' && text[i] != '"')
					{
						i++;
					}
					list.Add(new Token(Kind.Word, text.Substring(start, i - start)));
				}
			}
			list.Add(new Token(Kind.End, String.Empty));
			return list;
		}

		private Token Peek()
		{
			return Peek(0);
		}

		private Token Peek(int ahead)
		{
			int i = Math.Min(pos + ahead, tokens.Count - 1);
			return tokens[i];
		}

		private Token Next()
		{
			Token t = tokens[pos];
			if (pos < tokens.Count - 1)
			{
				pos++;
			}
			return t;
		}

		/// <summary>
		/// The meaning of a connector word, or null for an ordinary word. For w/N, distance gets N.
		/// </summary>
		private string ConnectorOf(Token t, out int distance)
		{
			distance = 0;
			if (t.Kind != Kind.Word)
			{
				return null;
			}
			string meaning;
			if (connectors.TryGetValue(t.Text, out meaning) && meaning != Within)
			{
				return meaning;
			}
			foreach (KeyValuePair<string, string> pair in connectors)
			{
				if (pair.Value == Within && t.Text.Length > pair.Key.Length
					&& t.Text.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase)
					&& Int32.TryParse(t.Text.Substring(pair.Key.Length), out distance))
				{
					return Within;
				}
			}
			return null;
		}

		private string ConnectorOf(Token t)
		{
			int distance;
			return ConnectorOf(t, out distance);
		}

		#endregion

		#region grammar

		private Query ParseOr(string field, bool inFilter)
		{
			Query left = ParseAnd(field, inFilter);
			while (ConnectorOf(Peek()) == Or)
			{
				Next();
				Query right = ParseAnd(field, inFilter);
				left = Combine(left, right, Occur.SHOULD, Occur.SHOULD);
			}
			return left;
		}

		private Query ParseAnd(string field, bool inFilter)
		{
			// A connector with nothing on its left is passed over.
			while (true)
			{
				string lead = ConnectorOf(Peek());
				if (lead == And || lead == AndAny || lead == Or)
				{
					Next();
					continue;
				}
				break;
			}
			Query left = ParseUnary(field, inFilter);
			while (true)
			{
				Token t = Peek();
				if (t.Kind == Kind.End || t.Kind == Kind.Close)
				{
					break;
				}
				int distance;
				string connector = ConnectorOf(t, out distance);
				if (connector == Or)
				{
					break;
				}
				if (connector == And)
				{
					Next();
					if (ConnectorOf(Peek()) == Not)
					{
						Next();
						left = Exclude(left, ParseUnary(field, inFilter));
					}
					else
					{
						left = Combine(left, ParseUnary(field, inFilter), Occur.MUST, Occur.MUST);
					}
				}
				else if (connector == Not)
				{
					Next();
					left = Exclude(left, ParseUnary(field, inFilter));
				}
				else if (connector == AndAny)
				{
					Next();
					left = Combine(left, ParseUnary(field, inFilter), Occur.MUST, Occur.SHOULD);
				}
				else if (connector == Within)
				{
					Next();
					left = Near(left, ParseUnary(field, inFilter), distance);
				}
				else if (connector == null)
				{
					// Side by side without a connector: both must match.
					left = Combine(left, ParseUnary(field, inFilter), Occur.MUST, Occur.MUST);
				}
				else
				{
					throw new QuerySyntaxException("Misplaced connector '" + t.Text + "'");
				}
			}
			return left;
		}

		private Query ParseUnary(string field, bool inFilter)
		{
			Token t = Peek();
			switch (t.Kind)
			{
				case Kind.End:
				case Kind.Close:
					throw new QuerySyntaxException("Missing search term");
				case Kind.Open:
				{
					Next();
					if (inFilter && Peek().Kind == Kind.Close)
					{
						Next();
						return new BooleanQuery();
					}
					Query inner = ParseOr(field, inFilter);
					Expect(Kind.Close);
					return inner;
				}
				case Kind.Phrase:
					Next();
					return TextQuery(t.Text, field);
			}

			string connector = ConnectorOf(t);
			if (connector == Not)
			{
				Next();
				return Negate(ParseUnary(field, inFilter));
			}
			if (connector != null)
			{
				throw new QuerySyntaxException("Misplaced connector '" + t.Text + "'");
			}

			string word = t.Text;
			string lower = word.ToLowerInvariant();
			if (ConnectorOf(Peek(1)) == Contains)
			{
				Next();
				Next();
				return ParseUnary(lower, inFilter);
			}
			if (lower == "xfirstword")
			{
				Next();
				return new MatchAllDocsQuery();
			}
			if (lower == "xfilter" && Peek(1).Kind == Kind.Open)
			{
				Next();
				Next();
				if (Peek().Kind == Kind.Close)
				{
					Next();
					return new BooleanQuery();
				}
				Query filter = ParseOr(null, true);
				Expect(Kind.Close);
				return filter;
			}
			if (lower == "mail" && Peek(1).Kind == Kind.Open)
			{
				Next();
				Next();
				StringBuilder address = new StringBuilder();
				while (Peek().Kind == Kind.Word || Peek().Kind == Kind.Phrase)
				{
					address.Append(Next().Text).Append(' ');
				}
				Expect(Kind.Close);
				return TextQuery(address.ToString(), field);
			}
			if (inFilter && Peek(1).Kind == Kind.Phrase && (lower == "word" || lower == "name"))
			{
				Next();
				return FilterItem(Next().Text);
			}
			if (ConnectorOf(Peek(1)) == To && Peek(2).Kind == Kind.Word && ConnectorOf(Peek(2)) == null)
			{
				Next();
				Next();
				string high = Next().Text;
				return Range(field == null ? IndexStore.TextField : IndexStore.KeyPrefix + field, lower, high.ToLowerInvariant());
			}

			// Plain words side by side form a phrase, as in dtSearch.
			List<string> words = new List<string>();
			words.Add(word);
			Next();
			while (Peek().Kind == Kind.Word && ConnectorOf(Peek()) == null
				&& Peek(1).Kind != Kind.Open && ConnectorOf(Peek(1)) != Contains && ConnectorOf(Peek(1)) != To)
			{
				words.Add(Next().Text);
			}
			if (words.Count == 1)
			{
				return WordQuery(word, field);
			}
			return TextQuery(String.Join(" ", words.ToArray()), field);
		}

		private void Expect(Kind kind)
		{
			if (Peek().Kind != kind)
			{
				throw new QuerySyntaxException(kind == Kind.Close ? "Missing ')' in the search request" : "Syntax error in the search request");
			}
			Next();
		}

		#endregion

		#region queries

		private static string TextFieldOf(string field)
		{
			return field == null ? IndexStore.TextField : IndexStore.FieldPrefix + field;
		}

		/// <summary>
		/// A single word: a wildcard query when it holds * or ?, otherwise its analysed words (one
		/// word, or a phrase when the analyzer splits it, as "john@example.com").
		/// </summary>
		private Query WordQuery(string word, string field)
		{
			// dtSearch's word marks (stemming ~, phonic #, fuzzy %, synonyms &) are not kept.
			string w = word.Trim('~', '#', '&', '=').Replace("%", String.Empty);
			if (w.IndexOf('*') >= 0 || w.IndexOf('?') >= 0)
			{
				return new WildcardQuery(new Term(TextFieldOf(field), w.ToLowerInvariant()));
			}
			return TextQuery(w, field);
		}

		private Query TextQuery(string text, string field)
		{
			string name = TextFieldOf(field);
			List<string> words = Analyze(name, text);
			if (words.Count == 0)
			{
				return null;
			}
			if (words.Count == 1)
			{
				return new TermQuery(new Term(name, words[0]));
			}
			PhraseQuery phrase = new PhraseQuery();
			foreach (string w in words)
			{
				phrase.Add(new Term(name, w));
			}
			return phrase;
		}

		private List<string> Analyze(string field, string text)
		{
			List<string> words = new List<string>();
			using (TokenStream stream = analyzer.GetTokenStream(field, new StringReader(text)))
			{
				ICharTermAttribute term = stream.AddAttribute<ICharTermAttribute>();
				stream.Reset();
				while (stream.IncrementToken())
				{
					words.Add(term.ToString());
				}
				stream.End();
			}
			return words;
		}

		private static Query Range(string field, string low, string high)
		{
			return TermRangeQuery.NewStringRange(field, low, high, true, true);
		}

		/// <summary>
		/// One xfilter word item: "field::low~~high", "field::value" (may hold wildcards), or the
		/// same without "field::" for the document's words.
		/// </summary>
		private Query FilterItem(string spec)
		{
			string field = IndexStore.TextField;
			string value = spec.Trim();
			int sep = value.IndexOf("::", StringComparison.Ordinal);
			if (sep >= 0)
			{
				field = IndexStore.KeyPrefix + value.Substring(0, sep).Trim().ToLowerInvariant();
				value = value.Substring(sep + 2);
			}
			value = value.ToLowerInvariant();
			int range = value.IndexOf("~~", StringComparison.Ordinal);
			if (range >= 0)
			{
				return Range(field, value.Substring(0, range).Trim(), value.Substring(range + 2).Trim());
			}
			if (value.IndexOf('*') >= 0 || value.IndexOf('?') >= 0)
			{
				return new WildcardQuery(new Term(field, value));
			}
			return new TermQuery(new Term(field, value));
		}

		private static Query Combine(Query left, Query right, Occur leftOccur, Occur rightOccur)
		{
			if (left == null)
			{
				return right;
			}
			if (right == null)
			{
				return left;
			}
			BooleanQuery q = new BooleanQuery();
			q.Add(left, leftOccur);
			q.Add(right, rightOccur);
			return q;
		}

		private static Query Exclude(Query left, Query right)
		{
			if (right == null)
			{
				return left;
			}
			BooleanQuery q = new BooleanQuery();
			q.Add(left ?? new MatchAllDocsQuery(), Occur.MUST);
			q.Add(right, Occur.MUST_NOT);
			return q;
		}

		private static Query Negate(Query q)
		{
			return q == null ? null : Exclude(new MatchAllDocsQuery(), q);
		}

		/// <summary>
		/// w/N between two words or phrases: both within N words of each other, in either order.
		/// Anything else falls back to "and".
		/// </summary>
		private static Query Near(Query left, Query right, int distance)
		{
			SpanQuery a = ToSpan(left);
			SpanQuery b = ToSpan(right);
			if (a == null || b == null || a.Field != b.Field)
			{
				return Combine(left, right, Occur.MUST, Occur.MUST);
			}
			return new SpanNearQuery(new SpanQuery[] { a, b }, distance, false);
		}

		private static SpanQuery ToSpan(Query q)
		{
			TermQuery term = q as TermQuery;
			if (term != null)
			{
				return new SpanTermQuery(term.Term);
			}
			PhraseQuery phrase = q as PhraseQuery;
			if (phrase != null)
			{
				Term[] terms = phrase.GetTerms();
				SpanQuery[] spans = new SpanQuery[terms.Length];
				for (int i = 0; i < terms.Length; i++)
				{
					spans[i] = new SpanTermQuery(terms[i]);
				}
				return new SpanNearQuery(spans, 0, true);
			}
			return null;
		}

		#endregion
	}
}
