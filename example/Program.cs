using System;
using System.IO;
using PubMethod;

// Exports three blocks of text, one page or section each, and counts the text that was written.
class Program
{
    static void Main()
    {
        string dir = pubMethod.getTempWorkDir();
        foreach (string name in new[] { "example.docx", "example.pdf", "example.pptx" })
        {
            string path = Path.Combine(dir, name);
            int result = pubMethod.TextToFile("Hello/#/PubMethod/#/world", path, "One/#/Two/#/Three");
            Console.WriteLine(path + ": TextToFile " + result + ", readFileText " + pubMethod.readFileText(path));
        }
    }
}
