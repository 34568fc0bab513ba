// Stand-in for the main program selviNor.exe, which is not part of this project: a plain window
// showing its arguments, each start noted (its arguments) in a .log file beside the exe.
using System;
using System.IO;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string line = string.Join(" ", args);
        File.AppendAllText(Path.ChangeExtension(Application.ExecutablePath, ".log"), line + Environment.NewLine);
        Form form = new Form { Text = Path.GetFileName(Application.ExecutablePath) };
        form.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "arguments: " + line });
        Application.Run(form);
    }
}
