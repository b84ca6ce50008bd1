// Stand-in for the DocoptNet package (not served here), written from its callers (018 MailService,
// 003 CommandLineArgs): parses a docopt usage text and matches the command line against it.
// Only what they call: Docopt.Apply, the PrintExit event and ValueObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DocoptNet
{
    public class PrintExitEventArgs : EventArgs
    {
        public PrintExitEventArgs(string message, int errorCode)
        {
            Message = message;
            ErrorCode = errorCode;
        }

        public string Message { get; }

        public int ErrorCode { get; }
    }

    public class DocoptExitException : Exception
    {
        public DocoptExitException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// One parsed value: a bool (flag, command), a string (option argument, argument) or an
    /// ArrayList of ValueObject (repeated argument).
    /// </summary>
    public class ValueObject
    {
        internal ValueObject(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public bool IsTrue => Value is bool b && b;

        public bool IsString => Value is string;

        public ArrayList AsList => Value as ArrayList;

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }

    public class Docopt
    {
        /// <summary>
        /// Raised instead of printing when help, the version or a usage error ends the parse.
        /// </summary>
        public event EventHandler<PrintExitEventArgs> PrintExit;

        /// <summary>
        /// Returns every option, argument and command of the usage text with its value; an absent
        /// option argument or argument maps to null. Help (-h/--help), the version (--version)
        /// and a command line that fits no usage line go to PrintExit when it has handlers (Apply
        /// then returns every key at its unset value), else are printed with Environment.Exit
        /// when exit is true, else thrown as DocoptExitException.
        /// </summary>
        public IDictionary<string, ValueObject> Apply(string doc, ICollection<string> argv, bool help = true,
            object version = null, bool optionsFirst = false, bool exit = false)
        {
            var options = ParseOptions(doc);
            var usage = Regex.Match(doc, @"usage:.*?(?=\n\s*\n|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline).Value;
            var lines = usage.Substring(usage.Length == 0 ? 0 : 6).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            var alternatives = lines.Select(l => ParsePattern(l.Split(new[] { ' ', '\t' }, 2).Skip(1).FirstOrDefault() ?? string.Empty, options)).ToList();
            var given = ParseArgv(argv.ToList(), options, optionsFirst);

            var result = new Dictionary<string, ValueObject>();
            foreach (var leaf in options.Concat(alternatives.SelectMany(p => p.Leaves())))
            {
                // A repeated flag or command gives a list of true values in this stub, where
                // docopt gives its count as an integer.
                result[leaf.Name] = leaf.Repeated ? new ValueObject(new ArrayList())
                    : leaf.Kind == Kind.Argument || leaf.ArgCount == 1 ? null : new ValueObject(false);
            }

            if (help && given.Any(g => g.Kind == Kind.Option && (g.Name == "--help" || g.Name == "-h")))
            {
                return Exit(doc.Trim('\r', '\n'), 0, exit, result);
            }

            if (version != null && given.Any(g => g.Kind == Kind.Option && g.Name == "--version"))
            {
                return Exit(version.ToString(), 0, exit, result);
            }

            foreach (var pattern in alternatives)
            {
                var collected = new List<Leaf>();
                if (pattern.Match(given, out var left, collected) && left.Count == 0)
                {
                    foreach (var leaf in collected)
                    {
                        result[leaf.Name] = new ValueObject(leaf.Value);
                    }

                    return result;
                }
            }

            return Exit(usage.Trim(), 1, exit, result);
        }

        private IDictionary<string, ValueObject> Exit(string message, int errorCode, bool exit, IDictionary<string, ValueObject> unset)
        {
            if (PrintExit != null)
            {
                PrintExit(this, new PrintExitEventArgs(message, errorCode));
                return unset;
            }

            if (!exit)
            {
                throw new DocoptExitException(message, errorCode);
            }

            Console.WriteLine(message);
            Environment.Exit(errorCode);
            return null;
        }

        private enum Kind
        {
            Option,
            Argument,
            Command,
            Required,
            Optional,
            Either,
            OneOrMore
        }

        /// <summary>
        /// A node of a usage pattern, or (with a value) a token of the command line.
        /// </summary>
        private class Leaf
        {
            public Kind Kind;
            public string Name;
            public string Short;
            public int ArgCount;
            public bool Repeated;
            public object Value;
            public List<Leaf> Children = new List<Leaf>();

            public IEnumerable<Leaf> Leaves() =>
                Children.Count == 0 && Kind < Kind.Required ? new[] { this } : Children.SelectMany(c => c.Leaves());

            public Leaf With(object value) => new Leaf { Kind = Kind, Name = Name, Short = Short, ArgCount = ArgCount, Repeated = Repeated, Value = value };

            public bool Match(List<Leaf> given, out List<Leaf> left, List<Leaf> collected)
            {
                left = given;
                switch (Kind)
                {
                    case Kind.Required:
                        var before = collected.Count;
                        foreach (var child in Children)
                        {
                            if (!child.Match(left, out left, collected))
                            {
                                collected.RemoveRange(before, collected.Count - before);
                                left = given;
                                return false;
                            }
                        }
                        return true;
                    case Kind.Optional:
                        foreach (var child in Children)
                        {
                            child.Match(left, out left, collected);
                        }
                        return true;
                    case Kind.Either:
                        List<Leaf> bestLeft = null, bestCollected = null;
                        foreach (var child in Children)
                        {
                            var tried = new List<Leaf>();
                            if (child.Match(given, out var childLeft, tried) && (bestLeft == null || childLeft.Count < bestLeft.Count))
                            {
                                bestLeft = childLeft;
                                bestCollected = tried;
                            }
                        }
                        if (bestLeft == null)
                        {
                            return false;
                        }
                        left = bestLeft;
                        collected.AddRange(bestCollected);
                        return true;
                    case Kind.OneOrMore:
                        var times = 0;
                        while (Children[0].Match(left, out var next, collected) && (times == 0 || next.Count < left.Count))
                        {
                            left = next;
                            times++;
                        }
                        return times > 0;
                }

                // A leaf takes the matching option anywhere on the command line, or the first
                // positional token.
                var index = Kind == Kind.Option
                    ? given.FindIndex(g => g.Kind == Kind.Option && g.Name == Name)
                    : given.FindIndex(g => g.Kind == Kind.Argument);
                if (index < 0 || (Kind == Kind.Command && !Equals(given[index].Value, Name)))
                {
                    return false;
                }

                left = given.Where((g, i) => i != index).ToList();
                var value = Kind == Kind.Command || (Kind == Kind.Option && ArgCount == 0) ? true : given[index].Value;
                if (Repeated)
                {
                    var list = collected.FirstOrDefault(c => c.Name == Name)?.Value as ArrayList;
                    if (list == null)
                    {
                        collected.Add(With(list = new ArrayList()));
                    }
                    list.Add(new ValueObject(value));
                }
                else
                {
                    collected.Add(With(value));
                }
                return true;
            }
        }

        private static List<Leaf> ParseOptions(string doc)
        {
            var options = new List<Leaf>();
            var section = Regex.Match(doc, @"options:.*", RegexOptions.IgnoreCase | RegexOptions.Singleline).Value;
            foreach (var line in section.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("-")))
            {
                var option = new Leaf { Kind = Kind.Option };
                // A "[default: ...]" in the description is ignored in this stub, so an absent
                // option argument stays null; docopt fills in the default.
                var names = line.Split(new[] { "  " }, 2, StringSplitOptions.None)[0].Replace(',', ' ').Replace('=', ' ');
                foreach (var token in names.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (token.StartsWith("--"))
                    {
                        option.Name = token;
                    }
                    else if (token.StartsWith("-"))
                    {
                        option.Short = token;
                    }
                    else
                    {
                        option.ArgCount = 1;
                    }
                }
                option.Name = option.Name ?? option.Short;
                options.Add(option);
            }
            return options;
        }

        private static Leaf FindOption(List<Leaf> options, string name, int argCount)
        {
            var option = options.FirstOrDefault(o => o.Name == name || o.Short == name);
            if (option == null)
            {
                option = new Leaf { Kind = Kind.Option, Name = name, ArgCount = argCount };
                options.Add(option);
            }
            return option;
        }

        private static Leaf ParsePattern(string text, List<Leaf> options)
        {
            var tokens = new Queue<string>(Regex.Replace(text, @"([\[\]\(\)\|]|\.\.\.)", " $1 ")
                .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            return ParseExpression(tokens, options);
        }

        private static Leaf ParseExpression(Queue<string> tokens, List<Leaf> options)
        {
            var either = new Leaf { Kind = Kind.Either };
            while (true)
            {
                var sequence = new Leaf { Kind = Kind.Required };
                while (tokens.Count > 0 && tokens.Peek() != "|" && tokens.Peek() != "]" && tokens.Peek() != ")")
                {
                    var atom = ParseAtom(tokens, options);
                    if (tokens.Count > 0 && tokens.Peek() == "...")
                    {
                        tokens.Dequeue();
                        foreach (var leaf in atom.Leaves())
                        {
                            leaf.Repeated = true;
                        }
                        atom = new Leaf { Kind = Kind.OneOrMore, Children = { atom } };
                    }
                    sequence.Children.Add(atom);
                }
                either.Children.Add(sequence);
                if (tokens.Count == 0 || tokens.Peek() != "|")
                {
                    return either.Children.Count == 1 ? sequence : either;
                }
                tokens.Dequeue();
            }
        }

        private static Leaf ParseAtom(Queue<string> tokens, List<Leaf> options)
        {
            var token = tokens.Dequeue();
            if (token == "(" || token == "[")
            {
                var inner = ParseExpression(tokens, options);
                tokens.Dequeue();
                return token == "(" ? inner : new Leaf { Kind = Kind.Optional, Children = { inner } };
            }

            if (token.StartsWith("-") && token != "-")
            {
                var parts = token.Split(new[] { '=' }, 2);
                var option = FindOption(options, parts[0], parts.Length - 1);
                if (option.ArgCount == 1 && parts.Length == 1 && tokens.Count > 0 && IsArgumentName(tokens.Peek()))
                {
                    tokens.Dequeue();
                }
                return option.With(null);
            }

            // "[options]" becomes a command named "options" in this stub; in docopt it stands for
            // every option of the options section.
            return new Leaf { Kind = IsArgumentName(token) ? Kind.Argument : Kind.Command, Name = token };
        }

        private static bool IsArgumentName(string token) =>
            (token.StartsWith("<") && token.EndsWith(">")) || (token.Any(char.IsLetter) && token == token.ToUpperInvariant());

        private static List<Leaf> ParseArgv(List<string> argv, List<Leaf> options, bool optionsFirst)
        {
            var parsed = new List<Leaf>();
            for (var i = 0; i < argv.Count; i++)
            {
                var arg = argv[i];
                if (arg == "--" || !arg.StartsWith("-") || arg == "-")
                {
                    // After "--", or after the first argument when options come first, the rest
                    // are arguments.
                    var rest = arg == "--" ? argv.Skip(i + 1) : optionsFirst ? argv.Skip(i) : new[] { arg };
                    parsed.AddRange(rest.Select(a => new Leaf { Kind = Kind.Argument, Value = a }));
                    if (arg == "--" || optionsFirst)
                    {
                        break;
                    }
                    continue;
                }

                var parts = arg.Split(new[] { '=' }, 2);
                var names = arg.StartsWith("--") ? new[] { parts[0] } : arg.Skip(1).Select(c => "-" + c).ToArray();
                for (var n = 0; n < names.Length; n++)
                {
                    // Only exact names match in this stub; docopt also accepts an unambiguous
                    // prefix of a long option.
                    var option = options.FirstOrDefault(o => o.Name == names[n] || o.Short == names[n])
                                 ?? new Leaf { Kind = Kind.Option, Name = names[n] };
                    object value = true;
                    if (option.ArgCount == 1)
                    {
                        // "--name=value", "-nvalue", or the next word on the command line.
                        value = arg.StartsWith("--") ? (parts.Length == 2 ? parts[1] : null)
                              : n + 1 < names.Length ? arg.Substring(n + 2) : null;
                        if (value == null && i + 1 < argv.Count)
                        {
                            value = argv[++i];
                        }
                        if (value == null)
                        {
                            // An option without its argument fits no usage line.
                            option = new Leaf { Kind = Kind.Option, Name = names[n] + "=" };
                        }
                        n = names.Length;
                    }
                    parsed.Add(option.With(value));
                }
            }
            return parsed;
        }
    }
}
