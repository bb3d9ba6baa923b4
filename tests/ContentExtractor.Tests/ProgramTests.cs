/*
 * These tests call the ContentExtractor assembly's entry point through reflection, on real files,
 * and check both the bytes it writes and the text it prints. xUnit builds a new instance for each
 * test, so each test gets its own temporary folder from the constructor, and Dispose removes that
 * folder. Run captures console output and sets the invariant culture around each call, then
 * restores both. Extract layers on Run: it writes a UTF-8 page, runs the program and checks the
 * byte order mark before returning the decoded result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace AIKnowledgeBaseExtractor.Tests
{
    /// <summary>
    /// Runs the program's own Main on real files in a temporary folder and checks the bytes it
    /// wrote and what it printed. The tests share Console, so they stay in this one class.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string folder;
        private readonly string input;
        private readonly string output;

        public ProgramTests()
        {
            folder = Directory.CreateTempSubdirectory("extractor-").FullName;
            input = Path.Combine(folder, "page.html");
            // The tests expect the program to write its result beside the input, using this
            // ".content.html" name.
            output = Path.Combine(folder, "page.content.html");
        }

        /// <summary>
        /// The recursive delete also removes the output file and the directory that the error test
        /// creates in place of the output.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        private static string Run(params string[] args)
        {
            // EntryPoint is the static Main method. Invoke gets a null target, and the args array
            // is wrapped in object[] so it arrives as Main's single string[] parameter instead of
            // being spread out as separate arguments.
            var entryPoint = Assembly.Load("ContentExtractor").EntryPoint;
            var output = new StringWriter();
            var console = Console.Out;
            var culture = CultureInfo.CurrentCulture;
            Console.SetOut(output);
            // The invariant culture keeps the reported percentage as "60.72%" with a dot on
            // machines whose culture uses a decimal comma.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                entryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally matters when Main throws, because otherwise later tests
                // would keep writing into this StringWriter.
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
            }
            return output.ToString();
        }

        // Writes the page as UTF-8 without a byte order mark, runs the program on it and returns
        // the text of the file it wrote, which must start with the UTF-8 byte order mark.
        private string Extract(string html, out string report)
        {
            // WriteAllText with no encoding argument writes UTF-8 without a byte order mark, so
            // any mark in the output must come from the program.
            File.WriteAllText(input, html);
            report = Run(input);
            var bytes = File.ReadAllBytes(output);
            // For UTF-8 the preamble is the three bytes EF BB BF, and the next line skips exactly
            // those three.
            Assert.Equal(Encoding.UTF8.GetPreamble(), bytes.Take(3));
            return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
        }

        [Fact]
        public void Extracts_the_content_of_a_page()
        {
            var page = "<!DOCTYPE html>\n<html>\n<head>\n  <title>Guide</title>\n"
                + "  <style>body { color: red; }</style>\n  <script>alert(1);</script>\n</head>\n<body>\n"
                + "  <header><h1>Site</h1></header>\n  <nav><a href=\"/home\">Home</a></nav>\n"
                + "  <div id=\"main\" class=\"content\" style=\"color:blue\" onclick=\"go()\" data-x=\"1\">\n"
                + "    <h2>Install   the\n      tool</h2>\n"
                + "    <p>Read the <a href=\"https://example.org/doc\" target=\"_blank\">docs</a>,   then run it.</p>\n"
                + "    <img src=\"pic.png\" alt=\"Diagram\" width=\"100\">\n"
                + "    <table border=\"1\" style=\"width:100%\"><tr><td colspan=\"2\">Cell</td></tr></table>\n"
                + "  </div>\n"
                + "  <form action=\"/s\"><label>Name</label><input type=\"text\"><button>Go</button></form>\n"
                + "  <footer>(c) 2026</footer>\n</body>\n</html>\n";

            var content = Extract(page, out var report);

            Assert.Equal("<!DOCTYPE html><html><body><div id=\"main\" class=\"content\"><h2>Install the tool</h2>"
                + "<p>Read the <a href=\"https://example.org/doc\">docs</a>, then run it.</p>"
                + "<img src=\"pic.png\" alt=\"Diagram\"><table border=\"1\"><tr><td colspan=\"2\">Cell</td></tr></table>"
                + "</div></body></html>", content);
            Assert.Contains("Extracted content saved to: " + output, report);
            Assert.Contains("Original size: 690 bytes", report);
            Assert.Contains("Content-only size: 271 bytes", report);
            // Worked numbers: 690 - 271 = 419, and 419 / 690 = 0.60724, which prints with two
            // decimals as 60.72%.
            Assert.Contains("Reduction: 419 bytes (60.72%)", report);
        }

        [Fact]
        public void Keeps_id_class_and_the_attributes_listed_for_the_tag()
        {
            var content = Extract("<a href=\"/a\" title=\"t\">A</a><div href=\"/d\" id=\"d\" class=\"k\" lang=\"en\">D</div>"
                + "<table><tr><td colspan=\"2\" style=\"color:red\">C</td></tr></table>", out _);

            // href survives on a but not on div, and colspan survives on td, while title, lang and
            // style are dropped everywhere.
            Assert.Equal("<a href=\"/a\">A</a><div id=\"d\" class=\"k\">D</div>"
                + "<table><tr><td colspan=\"2\">C</td></tr></table>", content);
        }

        [Fact]
        public void Drops_bare_empty_elements_and_compacts_whitespace()
        {
            var content = Extract("<p></p>\n<div>\n </div>\t<span> </span>\n<div class=\"x\"></div>\n<p>one    two\n\tthree</p>", out _);

            // The empty or whitespace-only p, div and span are removed, but the div with a class
            // stays. Whitespace between tags disappears, and runs inside text collapse to one
            // space.
            Assert.Equal("<div class=\"x\"></div><p>one two three</p>", content);
        }

        [Fact]
        public void Writes_a_utf16_page_back_in_utf16_with_its_byte_order_mark()
        {
            // Encoding.Unicode is UTF-16 little-endian, and WriteAllText writes its FF FE mark
            // first.
            File.WriteAllText(input, "<head><title>T</title></head><p>Grüße</p>", Encoding.Unicode);

            Run(input);

            Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("<p>Grüße</p>")),
                File.ReadAllBytes(output));
        }

        [Fact]
        public void Reports_mistakes_and_ends_normally()
        {
            Assert.Contains("Usage: ContentExtractor.exe <input.html>", Run());
            Assert.Contains("Error: File not found.", Run(Path.Combine(folder, "missing.html")));

            File.WriteAllText(input, "<p>Text</p>");
            // A directory at the output path makes the write fail, and the program must catch that
            // and print an error, because a throw would surface from Invoke. GetFiles lists only
            // files, so the single entry is the input.
            Directory.CreateDirectory(output);
            Assert.Contains("Error processing file", Run(input));
            Assert.Single(Directory.GetFiles(folder));
        }
    }
}
