/*
 * Tests a command-line image resizer by calling its entry point in-process with argument arrays
 * and checking Console text and the files it writes. Each test instance gets its own temp
 * directory holding a 1000×750 PNG, created in the constructor and deleted by Dispose. Run
 * redirects Console.Out and Console.Error, invokes the program, restores both, then stores the
 * captured text in fields that each test asserts on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;

namespace SizeGenerator.Tests
{
    // Runs the program through its entry point, as its users do; one class, since all share Console.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A random name keeps each test's files apart, since xUnit builds a new instance per test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string source;
        string output, error;

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
            source = Path.Combine(dir, "source.png");
            // A 4:3 source makes heights checkable: width 300 gives 300 × 750 / 1000 = 225.
            using (var bmp = new Bitmap(1000, 750))
                bmp.Save(source, ImageFormat.Png);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        void Run(params string[] args)
        {
            TextWriter stdout = Console.Out, stderr = Console.Error;
            StringWriter outWriter = new StringWriter(), errWriter = new StringWriter();
            Console.SetOut(outWriter);
            Console.SetError(errWriter);
            try
            {
                // The string array is wrapped as one element, so Invoke passes it as Main's single
                // parameter instead of spreading it as the parameter list.
                Assembly.Load("SizeGenerator").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing program from leaving Console redirected
                // for later tests.
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            output = outWriter.ToString();
            error = errWriter.ToString();
        }

        [Fact]
        public void FileNameAloneReportsSizeOrError()
        {
            Run(source);
            Assert.Contains("Width: 1000", output);
            Assert.Contains("Height: 750", output);

            // Each Run overwrites output and error, so this checks only the second call.
            Run(Path.Combine(dir, "missing.png"));
            Assert.Contains("Cannot get information of file", error);
        }

        [Fact]
        public void WritesResizedCopiesFromEitherEnd()
        {
            // Arguments 300, 100, 100 give widths 100, 200 and 300, and {res} takes each width.
            Run(source, "300", "100", "100", "logo{res}.png");
            Assert.True(File.Exists(Path.Combine(dir, "logo100.png")));
            Assert.True(File.Exists(Path.Combine(dir, "logo200.png")));
            using (var image = Image.FromFile(Path.Combine(dir, "logo300.png")))
            {
                Assert.Equal(new Size(300, 225), image.Size);
                Assert.Equal(ImageFormat.Png, image.RawFormat);
            }

            var gif = Path.Combine(dir, "source.gif");
            using (var image = Image.FromFile(source))
                image.Save(gif, ImageFormat.Gif);
            Run(gif, "100", "100", "100", "gif{res}.png");
            using (var image = Image.FromFile(Path.Combine(dir, "gif100.png")))
                Assert.Equal(new Size(100, 75), image.Size);
        }

        /// <summary>
        /// Each row holds a mask (null means none is passed), the expected file name and the
        /// expected format.
        /// </summary>
        public static readonly object[][] Formats =
        {
            new object[] { null, "300.jpg", ImageFormat.Jpeg },
            new object[] { "{res}.gif", "300.gif", ImageFormat.Gif }
        };

        [Theory]
        [MemberData(nameof(Formats))]
        public void MaskExtensionChoosesFormat(string mask, string file, ImageFormat format)
        {
            Run(mask == null ? new[] { source, "300", "300", "100" } : new[] { source, "300", "300", "100", mask });
            using (var image = Image.FromFile(Path.Combine(dir, file)))
                Assert.Equal(format, image.RawFormat);
        }

        [Fact]
        public void FailedWidthIsReportedAndLoopGoesOn()
        {
            // Widths 0, 100 and 200: width 0 fails, yet the other two are still written.
            Run(source, "0", "200", "100");
            Assert.Contains("Error generating width of 0 pixels", error);
            Assert.True(File.Exists(Path.Combine(dir, "100.jpg")));
            Assert.True(File.Exists(Path.Combine(dir, "200.jpg")));
        }

        [Fact]
        public void FewerThanFourArgumentsWriteNothing()
        {
            Run(source, "100", "200");
            // Only the source remains, so no output file was created.
            Assert.Equal(new[] { source }, Directory.GetFiles(dir));
        }
    }
}
