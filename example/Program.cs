// The start: plays the loader's and the game's part for the Skarner plug-in and reads commands
// from standard input, one a line (see README.md).
var host = new Skarner.Example.Host(System.Console.Out);
string line;
for (int number = 1; (line = System.Console.ReadLine()) != null; number++) host.Run(line, number);
