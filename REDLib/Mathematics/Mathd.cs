/*
 * One shared Random instance, used by Client seeding and list shuffling.
 */
using System;

namespace REDLib.Mathematics
{
    public static class Mathd
    {
        public static readonly Random Rnd = new Random();
    }
}
