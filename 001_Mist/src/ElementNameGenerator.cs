/*
 * Builds a made-up element name from an integer seed. Every random choice comes from one
 * FastRandom created from that seed. The name is an optional prefix, then a capitalised stem that
 * alternates consonants and vowels, then an optional ending, then an optional suffix. Repeated
 * entries in the lists act as weights, so a common entry is more likely to be drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mist
{
    public class ElementNameGenerator
    {
        public static string Generate(int seed)
        {
            // All draws below come from this one generator in a fixed order. Adding, removing or
            // reordering a draw changes what every later choice receives, and so changes the names
            // that existing seeds produce.
            FastRandom rand = new FastRandom(seed);

            // Each prefix keeps its trailing space, so the prefix stays a separate word in front
            // of the capitalised stem.
            List<string> prefixes = new List<string>()
            {
                "Dark ",
                "Light ",
                "Heavy ",
                "Cold ",
                "Petrified ",
                "Quantum ",
                "Alpha ",
                "Beta ",
                "Pure ",
                "Hybrid ",
                "Etheterial ",
                "Concentrated ",
            };
            List<string> suffixes = new List<string>()
            {
                " Plasma",
                "-2",
                "-X",
            };
            // Duplicates weight the draw. For example, "ium" fills 4 of the 21 entries, so it is
            // picked about 4/21 of the times an ending is added.
            List<string> endings = new List<string>()
            {
                "ius",
                "ius",
                "ous",
                "ous",
                "ium",
                "ium",
                "ium",
                "ium",
                "on",
                "ogen",
                "ogen",
                "anese",
                "er",
                "ine",
                "ine",
                "eon",
                "ur",
                "ony",
                "ury",
                "inum",
                "inum",
            };
            // The number of stem slots, not characters. 8 of the 10 entries are 3, so a stem has 3
            // slots 80% of the time and 5 slots 20% of the time.
            List<int> lengths = new List<int>()
            {
                3, 3, 3, 3, 3, 3, 3, 3,
                5, 5,
            };
            // Weighted like the other lists. "qu" is the one two-character entry, so a single slot
            // can add more than one letter.
            List<string> consonants = new List<string>()
            {
                "b", "b", "b",
                "c",
                "d", "d", "d", "d",
                "f", "f", "f", "f",
                "g", "g", "g", "g",
                "h", "h",
                "j",
                "k",
                "l", "l", "l",
                "m", "m", "m", "m",
                "n",
                "p", "p", "p",
                "qu",
                "r", "r", "r", "r",
                "s", "s", "s", "s", "s",
                "t", "t", "t", "t",
                "v",
                "w",
                "x",
                "y", "y",
                "z",
            };
            // After one of these four consonants, a 30% roll may append one character picked from
            // its string. For example, "t" can become "th" or "ts".
            Dictionary<string, string> followers = new Dictionary<string, string>()
            {
                { "t", "hs" },
                { "c", "hk" },
                { "g", "h" },
                { "s", "ctn" },
            };
            List<string> vowels = new List<string>()
            {
                "a",
                "e",
                "i",
                "o",
                "u",
            };
            
            StringBuilder resultName = new StringBuilder();
            int numLetters;
            // Starts true, so the first slot of a stem is a consonant.
            var nextIsConsenant = true;
            if (rand.Chance(0.1f))
            {
                string start = prefixes[rand.RangeMaxExcluded(0, prefixes.Count)];
                resultName.Append(start);
            }
            // Traced example with 3 slots: slot 0 gives consonant "t" plus follower "h", giving
            // "Th". Slot 1 gives vowel "a". Slot 2 gives consonant "r". The stem is "Thar", four
            // characters from three slots.
            numLetters = lengths[rand.RangeMaxExcluded(0, lengths.Count)];
            for (int i = 0; i < numLetters; i++)
            {
                
                if (nextIsConsenant)
                {
                    nextIsConsenant = false;
                    string letterToAdd = consonants[rand.RangeMaxExcluded(0, consonants.Count)];
                    
                    if (i == 0)
                    {
                        resultName.Append(letterToAdd.ToUpper());
                    }
                    else
                    {
                        resultName.Append(letterToAdd);
                    }

                    // Chance is evaluated first, so a random draw is used up for every consonant,
                    // even one that has no followers.
                    if (rand.Chance(0.3f) && followers.ContainsKey(letterToAdd))
                    {
                        string options = followers[letterToAdd];
                        char follower = options[rand.RangeMaxExcluded(0, options.Length)];
                        resultName.Append(follower);
                    }

                }
                else
                {
                    var letterToAdd = vowels[rand.RangeMaxExcluded(0, vowels.Count)];
                    resultName.Append(letterToAdd);

                    // In 4% of cases the flag stays false, so the next slot is another vowel, as
                    // in "ea".
                    if (rand.Chance(0.96f))
                    {
                        nextIsConsenant = true;
                    }
                }
            }
            // An ending is added 80% of the time. The rarer suffix (5%) is applied after it and
            // can stack with it.
            if (rand.Chance(0.8f))
            {
                string end = endings[rand.RangeMaxExcluded(0, endings.Count)];
                resultName.Append(end);
            }
            if (rand.Chance(0.05f))
            {
                string end = suffixes[rand.RangeMaxExcluded(0, suffixes.Count)];
                resultName.Append(end);
            }
            return resultName.ToString();
            
        }

       

    }
}
