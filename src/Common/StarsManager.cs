/*
 * Looks up three integers for a level by its exact name, such as "lev_b3", from a hard-coded chain
 * of string comparisons. The table covers lev_b1 to lev_b34, lev_a1 to lev_a8, lev_k1 to lev_k8
 * and lev_g1 to lev_g10. In every entry the three values rise from first to last. Level names use
 * the same vehicle-prefix-plus-number form that Settings builds, so the result of
 * Settings.GetCurrentLevel can be passed in directly.
 */
namespace Common
{
    public static class StarsManager
    {
        /// <summary>
        /// Builds a new array on each call, so callers may change it freely. An unknown, misspelled
        /// or differently cased name falls through every branch and returns the placeholder {0, 1,
        /// 2}. A null name does the same, because == on strings accepts null.
        /// </summary>
        public static int[] StarTime(string level)
        {
            var times = new[] { 0, 1, 2 };
            if (level == "lev_b1")
            {
                // Matching is exact string equality, so "lev_b01" would not match here; lev_b1 and
                // lev_b2 share the same three values.
                times[0] = 6;
                times[1] = 9;
                times[2] = 14;
            }
            else if (level == "lev_b2")
            {
                times[0] = 6;
                times[1] = 9;
                times[2] = 14;
            }
            else if (level == "lev_b3")
            {
                times[0] = 18;
                times[1] = 22;
                times[2] = 35;
            }
            else if (level == "lev_b4")
            {
                // lev_b4 and lev_b5 share their values, as do several later runs of consecutive
                // levels.
                times[0] = 14;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_b5")
            {
                times[0] = 14;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_b6")
            {
                times[0] = 33;
                times[1] = 45;
                times[2] = 60;
            }
            else if (level == "lev_b7")
            {
                times[0] = 25;
                times[1] = 35;
                times[2] = 50;
            }
            else if (level == "lev_b8")
            {
                times[0] = 11;
                times[1] = 16;
                times[2] = 30;
            }
            else if (level == "lev_b9")
            {
                times[0] = 30;
                times[1] = 40;
                times[2] = 60;
            }
            else if (level == "lev_b10")
            {
                // lev_b10 holds by far the largest values among lev_b1 to lev_b10.
                times[0] = 130;
                times[1] = 145;
                times[2] = 180;

            }
            else if (level == "lev_b11")
            {
                times[0] = 15;
                times[1] = 25;
                times[2] = 40;

            }
            else if (level == "lev_b12")
            {
                // lev_b12 through lev_b15 all use 30, 45 and 80.
                times[0] = 30;
                times[1] = 45;
                times[2] = 80;

            }
            else if (level == "lev_b13")
            {
                times[0] = 30;
                times[1] = 45;
                times[2] = 80;
            }
            else if (level == "lev_b14")
            {
                times[0] = 30;
                times[1] = 45;
                times[2] = 80;
            }
            else if (level == "lev_b15")
            {
                times[0] = 30;
                times[1] = 45;
                times[2] = 80;
            }
            else if (level == "lev_b16")
            {
                // Identical pairs follow: lev_b16 and lev_b17, lev_b18 and lev_b19, lev_b20 and
                // lev_b21, and then lev_b22 to lev_b24 share one set.
                times[0] = 40;
                times[1] = 60;
                times[2] = 90;
            }
            else if (level == "lev_b17")
            {
                times[0] = 40;
                times[1] = 60;
                times[2] = 90;
            }
            else if (level == "lev_b18")
            {
                times[0] = 35;
                times[1] = 50;
                times[2] = 80;
            }
            else if (level == "lev_b19")
            {
                times[0] = 35;
                times[1] = 50;
                times[2] = 80;
            }
            else if (level == "lev_b20")
            {
                times[0] = 40;
                times[1] = 60;
                times[2] = 90;
            }
            else if (level == "lev_b21")
            {
                times[0] = 40;
                times[1] = 60;
                times[2] = 90;
            }
            else if (level == "lev_b22")
            {
                times[0] = 60;
                times[1] = 80;
                times[2] = 120;
            }
            else if (level == "lev_b23")
            {
                times[0] = 60;
                times[1] = 80;
                times[2] = 120;
            }
            else if (level == "lev_b24")
            {
                times[0] = 60;
                times[1] = 80;
                times[2] = 120;
            }
            else if (level == "lev_b25")
            {
                times[0] = 90;
                times[1] = 120;
                times[2] = 180;
            }
            else if (level == "lev_b26")
            {
                times[0] = 60;
                times[1] = 90;
                times[2] = 120;
            }
            else if (level == "lev_b27")
            {
                times[0] = 80;
                times[1] = 110;
                times[2] = 155;
            }
            else if (level == "lev_b28")
            {
                times[0] = 90;
                times[1] = 120;
                times[2] = 180;
            }
            else if (level == "lev_b29")
            {
                // lev_b29 to lev_b31 hold the largest values in the whole table, rising to 380 for
                // lev_b31.
                times[0] = 170;
                times[1] = 210;
                times[2] = 270;
            }
            else if (level == "lev_b30")
            {
                times[0] = 230;
                times[1] = 270;
                times[2] = 330;
            }
            else if (level == "lev_b31")
            {
                times[0] = 290;
                times[1] = 330;
                times[2] = 380;
            }
            else if (level == "lev_b32")
            {
                times[0] = 80;
                times[1] = 110;
                times[2] = 150;
            }
            else if (level == "lev_b33")
            {
                times[0] = 80;
                times[1] = 110;
                times[2] = 150;
            }
            else if (level == "lev_b34")
            {
                times[0] = 130;
                times[1] = 160;
                times[2] = 210;
            }
            else if (level == "lev_a1")
            {
                // The lev_a group starts here. Its values do not follow lev_b's, and lev_a8 is
                // much larger than the rest of its group.
                times[0] = 5;
                times[1] = 8;
                times[2] = 12;
            }
            else if (level == "lev_a2")
            {
                times[0] = 12;
                times[1] = 16;
                times[2] = 25;
            }
            else if (level == "lev_a3")
            {
                times[0] = 10;
                times[1] = 15;
                times[2] = 25;
            }
            else if (level == "lev_a4")
            {
                times[0] = 15;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_a5")
            {
                times[0] = 35;
                times[1] = 45;
                times[2] = 60;
            }
            else if (level == "lev_a6")
            {
                times[0] = 15;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_a7")
            {
                times[0] = 20;
                times[1] = 25;
                times[2] = 35;
            }
            else if (level == "lev_a8")
            {
                times[0] = 70;
                times[1] = 80;
                times[2] = 120;
            }
            else if (level == "lev_k1")
            {
                // Several lev_k entries repeat lev_a values: k3 and k4 match a3, k2 and k6 match
                // a4 and a6, and k8 matches a8.
                times[0] = 6;
                times[1] = 9;
                times[2] = 13;
            }
            else if (level == "lev_k2")
            {
                times[0] = 15;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_k3")
            {
                times[0] = 10;
                times[1] = 15;
                times[2] = 25;
            }
            else if (level == "lev_k4")
            {
                times[0] = 10;
                times[1] = 15;
                times[2] = 25;
            }
            else if (level == "lev_k5")
            {
                times[0] = 30;
                times[1] = 45;
                times[2] = 60;
            }
            else if (level == "lev_k6")
            {
                times[0] = 15;
                times[1] = 20;
                times[2] = 30;
            }
            else if (level == "lev_k7")
            {
                times[0] = 23;
                times[1] = 30;
                times[2] = 45;
            }
            else if (level == "lev_k8")
            {
                times[0] = 70;
                times[1] = 80;
                times[2] = 120;
            }
            else if (level == "lev_g1")
            {
                // Each lev_g entry equals the lev_b entry with the same number plus 2 in every
                // slot. For example, lev_b1's 6, 9 and 14 become 8, 11 and 16 here, so keeping
                // that relation means editing both entries.
                times[0] = 8;
                times[1] = 11;
                times[2] = 16;
            }
            else if (level == "lev_g2")
            {
                times[0] = 8;
                times[1] = 11;
                times[2] = 16;
            }
            else if (level == "lev_g3")
            {
                times[0] = 20;
                times[1] = 24;
                times[2] = 37;
            }
            else if (level == "lev_g4")
            {
                times[0] = 16;
                times[1] = 22;
                times[2] = 32;
            }
            else if (level == "lev_g5")
            {
                times[0] = 16;
                times[1] = 22;
                times[2] = 32;
            }
            else if (level == "lev_g6")
            {
                times[0] = 35;
                times[1] = 47;
                times[2] = 62;
            }
            else if (level == "lev_g7")
            {
                times[0] = 27;
                times[1] = 37;
                times[2] = 52;
            }
            else if (level == "lev_g8")
            {
                times[0] = 13;
                times[1] = 18;
                times[2] = 32;
            }
            else if (level == "lev_g9")
            {
                times[0] = 32;
                times[1] = 42;
                times[2] = 62;
            }
            else if (level == "lev_g10")
            {
                times[0] = 132;
                times[1] = 147;
                times[2] = 182;
            }
            return times;
        }
    }
}
