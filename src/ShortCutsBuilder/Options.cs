/*
 * Command-line options filled by the CommandLine parser, with -s and -f both required. A help
 * request or a parse error produces usage text built automatically from these attributes.
 */
using CommandLine;
using CommandLine.Text;

namespace ShortCutsBuilder
{
    internal class Options
    {
        [Option('s', "suffix", Required = true, HelpText = "menu shorcuts suffix")]
        public string Suffix { get; set; }

        [Option('f', "FileName", Required = true, HelpText = "Input xml file")]
        public string FileName { get; set; }

        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            // The errors handler adds the parse errors held in LastParserState to the generated
            // usage text.
            return HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
