// ContentBuilder: the stand-in for XNA's effect compiler, XACT tool and model importer. It
// reads the game's placeholder list (002_Game01/Content/placeholders.txt) and writes MonoGame
// 3.8.3 DesktopGL content into an output Content folder: blank textures, placeholder models
// (with the picking Tag that Utils.RayIntersectsModel reads), silent sound effects, the XACT
// .xgs/.xsb/.xwb holding every cue (each a short silent sound), and the four effects packed
// from the GLSL in Content/Shaders.
// Fonts are not written here: Content.mgcb builds them with MonoGame's own content builder.
//
// Usage: ContentBuilder <placeholders.txt> <source Content folder> <output Content folder>
namespace ContentBuilder
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    public static class Program
    {
        public static int Main(string[] aArgs)
        {
            if (aArgs.Length != 3)
            {
                Console.Error.WriteLine("usage: ContentBuilder <placeholders.txt> <source Content folder> <output Content folder>");
                return 2;
            }
            string lSourceDir = aArgs[1];
            string lOutputDir = aArgs[2];
            List<string> lCues = new List<string>();
            int lCount = 0;
            int lLineNumber = 0;
            foreach (string lRawLine in File.ReadAllLines(aArgs[0]))
            {
                lLineNumber++;
                string lLine = lRawLine.Trim();
                if (lLine.Length == 0 || lLine.StartsWith("#"))
                {
                    continue;
                }
                int lSpace = lLine.IndexOf(' ');
                string lKind = lSpace < 0 ? lLine : lLine.Substring(0, lSpace);
                string lRest = lSpace < 0 ? "" : lLine.Substring(lSpace + 1).Trim();
                string[] lFields = lRest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (lKind)
                    {
                        case "texture":
                            TextureWriter.write(outPath(lOutputDir, lFields[0]), number(lFields, 1, 64), number(lFields, 2, 64),
                                                lFields.Length > 3 ? lFields[3] : "707070");
                            break;
                        case "model":
                            ModelWriter.write(outPath(lOutputDir, lFields[0]), lFields[0],
                                              number(lFields, 1, 1f), number(lFields, 2, 1f), number(lFields, 3, 1f));
                            break;
                        case "sound":
                            SoundWriter.writeSoundEffect(outPath(lOutputDir, lFields[0]));
                            break;
                        case "effect":
                            EffectWriter.write(outPath(lOutputDir, lFields[0]), lFields[0], lSourceDir);
                            break;
                        case "font":
                            checkFont(lSourceDir, lFields[0]);
                            continue;
                        case "cue":
                            // A cue name may hold spaces ("Rave Stab 40"), so it runs to the end of the line.
                            if (!lCues.Contains(lRest))
                            {
                                lCues.Add(lRest);
                            }
                            continue;
                        default:
                            throw new InvalidDataException("unknown kind '" + lKind + "'");
                    }
                    lCount++;
                }
                catch (Exception lError) when (!(lError is IOException))
                {
                    Console.Error.WriteLine(aArgs[0] + "(" + lLineNumber + "): error: " + lError.Message);
                    return 1;
                }
            }
            // Game1 opens "Content\\XACTAudio\\XBox\\<name>"; TitleContainer turns the backslashes
            // into '/' on Linux, so the files are written at those names.
            string lXactDir = Path.Combine(lOutputDir, "XACTAudio", "XBox");
            Directory.CreateDirectory(lXactDir);
            XactWriter.write(Path.Combine(lXactDir, "SceneStudioXY.xgs"), Path.Combine(lXactDir, "Sound Bank.xsb"),
                             Path.Combine(lXactDir, "Wave Bank.xwb"), lCues);
            Console.WriteLine("ContentBuilder: " + lCount + " assets and " + lCues.Count + " cues written to " + lOutputDir);
            return 0;
        }

        private static string outPath(string aOutputDir, string aAssetName)
        {
            string lPath = Path.Combine(aOutputDir, aAssetName.Replace('\\', '/') + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(lPath));
            return lPath;
        }

        private static float number(string[] aFields, int aIndex, float aDefault)
        {
            return aFields.Length > aIndex ? float.Parse(aFields[aIndex], CultureInfo.InvariantCulture) : aDefault;
        }

        private static int number(string[] aFields, int aIndex, int aDefault)
        {
            return aFields.Length > aIndex ? int.Parse(aFields[aIndex], CultureInfo.InvariantCulture) : aDefault;
        }

        private static void checkFont(string aSourceDir, string aFontName)
        {
            if (!File.Exists(Path.Combine(aSourceDir, aFontName + ".spritefont")))
            {
                Console.WriteLine("warning: font " + aFontName + " has no " + aFontName + ".spritefont in Content (add one and list it in Content.mgcb)");
            }
        }
    }
}
