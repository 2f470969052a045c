// Stand-in for CommandLineParser 1.9 (namespaces CommandLine and CommandLine.Text), which no registry here serves:
// only the members that ShortCutsBuilder calls. It reads "-s value" and "--suffix value" into the [Option] properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char ShortName { get; }
        public string LongName { get; }
        public bool Required { get; set; }
        public string HelpText { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ParserStateAttribute : Attribute
    {
        internal static PropertyInfo PropertyOf(object options)
        {
            return options.GetType().GetProperties().FirstOrDefault(p => p.IsDefined(typeof(ParserStateAttribute)));
        }

        internal static IParserState Of(object options)
        {
            return (IParserState)PropertyOf(options)?.GetValue(options);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public interface IParserState
    {
        IList<string> Errors { get; }
    }

    public class Parser
    {
        public static Parser Default { get; } = new Parser();

        public bool ParseArguments(string[] args, object options)
        {
            var state = new ParserState();
            var type = options.GetType();
            var help = args.Contains("--help");
            var given = new HashSet<string>();
            for (var i = 0; i < args.Length && !help; i++)
            {
                var property = type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<OptionAttribute>() is OptionAttribute o
                    && (args[i] == "-" + o.ShortName || args[i] == "--" + o.LongName));
                if (property == null)
                    state.Errors.Add("unknown option " + args[i]);
                else if (i + 1 == args.Length)
                    state.Errors.Add("no value for " + args[i]);
                else
                {
                    // Every option takes the next argument as a plain string, whatever the
                    // property type; the library instead converts values to the property's type,
                    // treats bool options as switches with no value and also accepts --name=value,
                    // which this stub reports as an unknown option.
                    property.SetValue(options, args[++i]);
                    given.Add(property.Name);
                }
            }
            foreach (var property in type.GetProperties().Where(p => !help && !given.Contains(p.Name)))
            {
                var option = property.GetCustomAttribute<OptionAttribute>();
                if (option != null && option.Required)
                    state.Errors.Add(string.Format("required option -{0}, --{1} is missing", option.ShortName, option.LongName));
            }
            ParserStateAttribute.PropertyOf(options)?.SetValue(options, state);
            if (!help && state.Errors.Count == 0) return true;
            Console.WriteLine(type.GetMethods().First(m => m.IsDefined(typeof(HelpOptionAttribute))).Invoke(options, null));
            return false;
        }

        private class ParserState : IParserState
        {
            public IList<string> Errors { get; } = new List<string>();
        }
    }
}

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder text = new StringBuilder();

        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            var help = new HelpText();
            var state = ParserStateAttribute.Of(options);
            if (state != null && state.Errors.Count > 0) onError(help);
            foreach (var option in options.GetType().GetProperties().Select(p => p.GetCustomAttribute<OptionAttribute>()).Where(o => o != null))
            {
                help.text.AppendFormat("  -{0}, --{1}\t{2}{3}", option.ShortName, option.LongName, option.Required ? "Required. " : "", option.HelpText).AppendLine();
            }
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            foreach (var error in ParserStateAttribute.Of(options).Errors)
            {
                current.text.AppendLine("ERROR: " + error);
            }
        }

        public static implicit operator string(HelpText help)
        {
            return help.text.ToString();
        }
    }
}
