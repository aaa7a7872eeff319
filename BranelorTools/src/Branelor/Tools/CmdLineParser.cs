using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Branelor.Tools
{
    /// <summary>
    /// Parses command line arguments into the options that were added to it: switches ("-d") and
    /// parameters followed by their value ("-s file").
    /// </summary>
    public class CmdLineParser
    {
        private readonly List<Option> options = new List<Option>();

        /// <summary>
        /// If true, Parse throws an InvalidOptionsException for unknown options, missing or malformed
        /// values and missing required parameters; if false, such arguments are ignored.
        /// </summary>
        public bool ThrowInvalidOptionsException { get; set; } = true;

        public Option AddBoolSwitch(string name, string description)
        {
            return Add(new Option(name, description, typeof(bool), false));
        }

        public Option AddStringParameter(string name, string description, bool required)
        {
            return Add(new Option(name, description, typeof(string), required));
        }

        public Option AddIntParameter(string name, string description, bool required)
        {
            return Add(new Option(name, description, typeof(int), required));
        }

        public void Parse(string[] args)
        {
            var errors = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                Option option = options.FirstOrDefault(o => string.Equals(o.Name, args[i], StringComparison.OrdinalIgnoreCase));
                if (option == null)
                {
                    errors.Add("Unknown option: " + args[i]);
                    continue;
                }

                if (option.ValueType == typeof(bool))
                {
                    option.Value = true;
                    option.IsMatched = true;
                    continue;
                }

                if (i + 1 >= args.Length)
                {
                    errors.Add("Missing value for option " + option.Name);
                    continue;
                }

                string text = args[++i];
                if (option.ValueType == typeof(int))
                {
                    if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                    {
                        errors.Add("Option " + option.Name + " needs a number: " + text);
                        continue;
                    }

                    option.Value = number;
                }
                else
                {
                    option.Value = text;
                }

                option.IsMatched = true;
            }

            errors.AddRange(options.Where(o => o.IsRequired && !o.IsMatched).Select(o => "Missing option " + o.Name));
            if (errors.Count > 0 && ThrowInvalidOptionsException)
            {
                throw new InvalidOptionsException(string.Join(Environment.NewLine, errors));
            }
        }

        private Option Add(Option option)
        {
            options.Add(option);
            return option;
        }

        /// <summary>
        /// An option that the parser recognises, and after parsing whether it was given and its value.
        /// </summary>
        public class Option
        {
            internal Option(string name, string description, Type valueType, bool isRequired)
            {
                Name = name;
                Description = description;
                ValueType = valueType;
                IsRequired = isRequired;
            }

            public string Name { get; }

            public string Description { get; }

            public Type ValueType { get; }

            public bool IsRequired { get; }

            public bool IsMatched { get; internal set; }

            /// <summary>
            /// true for a switch, the string or the int for a parameter; null if not matched.
            /// </summary>
            public object Value { get; internal set; }
        }

        public class InvalidOptionsException : Exception
        {
            public InvalidOptionsException(string message) : base(message)
            {
            }
        }
    }
}
