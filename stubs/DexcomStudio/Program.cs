// Stand-in for Dexcom Studio (a program that cannot be had here): it only runs, as the studio
// does, until it is killed.
using System.Threading;

Thread.Sleep(Timeout.Infinite);
