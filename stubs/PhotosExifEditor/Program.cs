/*
 * Stand-in for the editor, a separate program that can't be had here. It prints the arguments it
 * was started with, then exits.
 */
using System;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("PhotosExifEditor started with: " + string.Join(" ", args));
    }
}
