// The start: loads the scene, then hands the player's commands to the host, one a line, until input ends.
using System;

Host host = new Host(Console.Out);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    host.Execute(line);
}
