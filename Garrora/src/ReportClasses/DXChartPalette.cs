/*
 * Supplies named chart colour palettes and derives per-series colours from them. A flat static
 * table of (name, colour, colour) rows is grouped, on the first read of Palette, into one
 * DXPaletteItem per distinct name, with each item's pairs kept in table order. The resulting
 * dictionary is cached and returned to every later caller. GetPaletteItem looks a name up in that
 * dictionary and falls back to the "Metro" entry for unknown names. A DXPaletteItem hands out the
 * first colour of a pair by wrapping index, either unchanged through GetColour or lightened toward
 * white by series position through GetGraduatedColor, the latter using the private linear Blend.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garrora.ReportClasses
{
    /// <summary>
    /// Holds only static state, so the palette dictionary and its lock are shared by every caller
    /// in the process. Once the dictionary has been built, nothing in this class rebuilds it.
    /// </summary>
    public static class DXChartPalette
    { 
        /// <summary>
        /// Guards the one-time build in Palette. Because it is private and used only there, no
        /// outside code can take this lock and hold up the build.
        /// </summary>
        private static object lockobject = new object();

        /// <summary>
        /// Returns the item whose key matches name exactly, using the dictionary's default
        /// case-sensitive ordinal comparison, so "metro" does not match "Metro". An unknown name
        /// yields the "Metro" item instead of null or an exception, so callers cannot tell from the
        /// result whether their name was found. A null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static DXPaletteItem GetPaletteItem(String name)
        {
            // Palette is read twice here, and each read takes the lock. After the first build both
            // reads return the same cached dictionary, so a key found by ContainsKey is still
            // there for the indexer. The fallback indexer succeeds only because the table contains
            // rows named "Metro". Without them, every unknown name would end in a
            // KeyNotFoundException.
            return (Palette.ContainsKey(name)) ? Palette[name] : Palette["Metro"];
        }
        /// <summary>
        /// Null until the first Palette read. It is assigned only while it is null and never reset
        /// afterwards, so the dictionary is built at most once.
        /// </summary>
        private static Dictionary<string, DXPaletteItem> _Palette = null;
        /// <summary>
        /// Lazily groups exportedPalette into one DXPaletteItem per distinct name and returns the
        /// cached dictionary. The dictionary and its items are the shared instances, not copies.
        /// Anything a caller adds or removes here, or appends through an item's Add or Colours, is
        /// seen by every later caller, including GetPaletteItem.
        /// </summary>
        public static Dictionary<string, DXPaletteItem> Palette
        {
             get
            {
                // Checking and building inside one lock stops two threads that arrive together
                // from both seeing null and building separate dictionaries. The second thread
                // waits and then finds the field already set. The cost is one lock acquisition on
                // every read, even long after the build has finished.
                lock (lockobject)
                {
                    // The null check sits inside the lock so that it is evaluated again after any
                    // wait. A thread that waited while another thread built the table skips
                    // straight to the return.
                    if (_Palette == null)
                    {
                        // Created empty and filled row by row below. Because the field is set
                        // before filling starts, this null check is what prevents any rebuild.
                        _Palette = new Dictionary<string, DXPaletteItem>();
                        // Rows are visited in table order, and that order fixes each palette's
                        // colour indices: the first row for a name becomes index 0 of its item,
                        // the next becomes index 1, and so on. Rows for one name do not have to be
                        // adjacent. A later row with a name already seen is simply appended to the
                        // existing item.
                        foreach (var tu in exportedPalette)
                        {
                            // Branches on whether this name has already produced an item. Names
                            // are compared exactly, so two rows whose names differ only in case or
                            // spacing end up in separate palettes.
                            if (_Palette.ContainsKey(tu.Item1))
                            {
                                // Appends the row's two colours as the next pair of the existing
                                // item. For example, the third "Apex" row becomes Apex index 2,
                                // after the two earlier Apex rows.
                                _Palette[tu.Item1].Add(tu.Item2, tu.Item3);
                            }
                            else
                            {
                                // First row for this name: the item is created with that name,
                                // which is also used as its dictionary key below. For items built
                                // here, PaletteName and the key therefore always agree.
                                DXPaletteItem newItem = new DXPaletteItem(tu.Item1);
                                newItem.Add(tu.Item2, tu.Item3);
                                // Dictionary.Add would throw ArgumentException on a duplicate key.
                                // The ContainsKey branch above means this line is reached only for
                                // names not yet present.
                                _Palette.Add(tu.Item1, newItem);
                            }
                        }
                    }
                }
                // Returned outside the lock. By this point _Palette is non-null and is never
                // reassigned, so every caller receives the same dictionary instance.
                return _Palette;
            }
        }

        /// <summary>
        /// One named palette, held as an ordered list of colour pairs. Only Item1 of each pair
        /// feeds GetColour and GetGraduatedColor; Item2 is stored but can only be reached through
        /// Colours. The index-based methods wrap around the list, so a palette with six pairs
        /// repeats its colours every six indices.
        /// </summary>
        public class DXPaletteItem
        {
            /// <summary>
            /// Set once by the constructor and read-only to code outside the class. For items built
            /// by Palette it equals the dictionary key.
            /// </summary>
            public string PaletteName { get; private set; }
            /// <summary>
            /// Private auto-property holding the pairs in insertion order. The constructor creates
            /// it empty, so Add and the getters never see null.
            /// </summary>
            private List<Tuple<Color, Color>> _Colours { get; set; }

            /// <summary>
            /// Returns the live list itself, not a copy. Adding or removing entries through it
            /// changes what GetColour and GetGraduatedColor return. Clearing it makes both of them
            /// throw DivideByZeroException from their modulo.
            /// </summary>
            public List<Tuple<Color, Color>> Colours
            {
                get
                {
                    return _Colours;
                }
            }


            /// <summary>
            /// A new item has no colours. GetColour and GetGraduatedColor throw on it until Add has
            /// been called at least once.
            /// </summary>
            public DXPaletteItem(string name)
            {
                PaletteName = name;
                _Colours = new List<Tuple<Color, Color>>();
            }
            /// <summary>
            /// Appends one pair, and the order of calls fixes each pair's index. Duplicates are
            /// kept, so adding the same pair twice makes it appear twice in the wrap-around cycle.
            /// </summary>
            public void Add(Color c1, Color c2)
            {
                // Tuple and Color are both immutable, so a stored pair cannot change afterwards.
                // Only list membership can change.
                _Colours.Add(new Tuple<Color, Color>(c1, c2));
            }
            /// <summary>
            /// Maps any non-negative index onto the list by remainder. For example, with 6 pairs,
            /// index 7 gives 7 % 6 = 1 and returns Item1 of the second pair. A negative index gives
            /// a negative remainder in C# (-1 % 6 = -1), which the list indexer rejects with
            /// ArgumentOutOfRangeException. An empty list throws DivideByZeroException.
            /// </summary>
            public Color GetColour(int index)
            {
                // Returns only Item1; the pair's second colour is ignored here.
                return _Colours[index % _Colours.Count].Item1;
            }
            /// <summary>
            /// Picks the base colour by wrapping index exactly as GetColour does, then lightens it
            /// in proportion to seriesNumber / seriesCount. Series 0 gets the base colour
            /// unchanged, and series seriesCount gets the colour 80% of the way to white. Values in
            /// between give evenly spaced shades, so numbering series 0 to seriesCount - 1 never
            /// reaches the lightest shade.
            /// </summary>
            public Color GetGraduatedColor(int index, int seriesNumber, int seriesCount)
            {
                // Same wrapping rule as GetColour, and the same exceptions for a negative index or
                // an empty list.
                Color c1 = _Colours[index % _Colours.Count].Item1;
                // Lightest shade any series can reach: each channel moves 80% of the way from the
                // base value toward 255. For example, a red channel of 100 becomes 100 + (255 -
                // 100) * 0.8 = 224.
                Color c2 = Blend(c1, Color.White, 0.8f);
                // Simplifies to seriesNumber / seriesCount, computed in float so that integer
                // division does not truncate it to 0. For example, seriesNumber 1 of 4 gives 1 -
                // (4 - 1) / 4 = 0.25. A seriesCount of 0 makes this NaN or infinity, which the
                // Int32 conversion in Blend rejects with OverflowException.
                float c3 = 1.0f - ((Convert.ToSingle(seriesCount) - Convert.ToSingle(seriesNumber)) / Convert.ToSingle(seriesCount));
                // Interpolates from the base colour toward the lightened one. Continuing the
                // example, t = 0.25 gives 100 + (224 - 100) * 0.25 = 131. If seriesNumber exceeds
                // seriesCount, t is above 1 and the channels overshoot past the lightened colour:
                // t = 2 gives 100 + 124 * 2 = 348, which Color.FromArgb rejects with
                // ArgumentException. A negative seriesNumber instead pushes the colour darker than
                // the base, and can likewise leave the 0 to 255 range.
                return Blend(c1, c2, c3);
            }
            /// <summary>
            /// Linear interpolation of each RGB channel: t = 0 returns c1's channels, t = 1 returns
            /// c2's, and values in between mix the two in proportion. Alpha is not interpolated.
            /// The result is rebuilt with the three-argument FromArgb, which makes it fully opaque
            /// whatever the alpha of either input.
            /// </summary>
            private Color Blend(Color c1, Color c2, float t)
            {
                // The byte channels are converted to float so the fractional product with t is not
                // lost before the final rounding.
                float c1r = Convert.ToSingle(c1.R);
                float c1g = Convert.ToSingle(c1.G);
                float c1b = Convert.ToSingle(c1.B);
                float c2r = Convert.ToSingle(c2.R);
                float c2g = Convert.ToSingle(c2.G);
                float c2b = Convert.ToSingle(c2.B);

                // Each channel is c1 + (c2 - c1) * t. For example, c1 = 200, c2 = 100 and t = 0.5
                // give 200 + (-100) * 0.5 = 150, so the same formula blends toward darker colours
                // as well as lighter ones.
                float newR = c1r + (c2r - c1r) * t;
                float newG = c1g + (c2g - c1g) * t;
                float newB = c1b + (c2b - c1b) * t;
                // Convert.ToInt32 rounds to the nearest integer and sends exact halves to the even
                // neighbour, so 12.5 becomes 12 and 13.5 becomes 14. It throws OverflowException
                // for NaN or infinity.
                Int32 iR = Convert.ToInt32(newR);
                Int32 iG = Convert.ToInt32(newG);
                Int32 iB = Convert.ToInt32(newB);

                // Color.FromArgb throws ArgumentException if any channel falls outside 0 to 255.
                // For t between 0 and 1, each rounded channel stays between the two inputs'
                // channels, which are already in range, so only a t outside that interval can
                // trigger the exception.
                return Color.FromArgb(iR, iG, iB);
            }

        }
        /// <summary>
        /// Source rows for Palette. Each row is a palette name followed by one colour pair, and
        /// each colour is built with Color.FromArgb(int), which unpacks a single packed 32-bit ARGB
        /// value. Row order within a name becomes index order in that palette, and only the first
        /// colour of each row is used by the index-based methods. Some rows repeat under different
        /// names, and each name still becomes its own item. The rows named "Metro" must stay,
        /// because GetPaletteItem falls back to them. The type initializer fills this list before
        /// any static member such as Palette can run, so the lazy build always finds it populated.
        /// </summary>
        private static List<Tuple<string, Color, Color>> exportedPalette = new List<Tuple<string, Color, Color>>()
        {new Tuple<string, Color, Color>("Apex", Color.FromArgb(-3229338), Color.FromArgb(-6058700)),
new Tuple<string, Color, Color>("Apex", Color.FromArgb(-6508412), Color.FromArgb(-9534636)),
new Tuple<string, Color, Color>("Apex", Color.FromArgb(-9719351), Color.FromArgb(-12942178)),
new Tuple<string, Color, Color>("Apex", Color.FromArgb(-10123825), Color.FromArgb(-13412956)),
new Tuple<string, Color, Color>("Apex", Color.FromArgb(-8492087), Color.FromArgb(-11650402)),
new Tuple<string, Color, Color>("Apex", Color.FromArgb(-6063685), Color.FromArgb(-9090673)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-1016055), Color.FromArgb(-5744378)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-6346442), Color.FromArgb(-9495258)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-14985092), Color.FromArgb(-15516073)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-11631294), Color.FromArgb(-13148882)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-10467208), Color.FromArgb(-12373420)),
new Tuple<string, Color, Color>("Aspect", Color.FromArgb(-4089767), Color.FromArgb(-7312330)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-10395295), Color.FromArgb(-12303292)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-5000269), Color.FromArgb(-8553091)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-8289919), Color.FromArgb(-10855846)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-11513776), Color.FromArgb(-13092808)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-6974059), Color.FromArgb(-9934744)),
new Tuple<string, Color, Color>("Black and White", Color.FromArgb(-2434342), Color.FromArgb(-6710887)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-15765662), Color.FromArgb(-16036215)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-16736807), Color.FromArgb(-16747618)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-16002855), Color.FromArgb(-16148066)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-15675492), Color.FromArgb(-16018579)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-8597406), Color.FromArgb(-10973627)),
new Tuple<string, Color, Color>("Blue", Color.FromArgb(-5914039), Color.FromArgb(-9205965)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-13331270), Color.FromArgb(-14523524)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-10963264), Color.FromArgb(-12812668)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-9060953), Color.FromArgb(-11500942)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-8745842), Color.FromArgb(-12169135)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-8082250), Color.FromArgb(-10914694)),
new Tuple<string, Color, Color>("Blue Green", Color.FromArgb(-14253114), Color.FromArgb(-14984311)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-11901268), Color.FromArgb(-13548432)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-10314287), Color.FromArgb(-12226669)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-14057515), Color.FromArgb(-14787687)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-8417367), Color.FromArgb(-11576984)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-10837330), Color.FromArgb(-12883086)),
new Tuple<string, Color, Color>("Blue Warm", Color.FromArgb(-6451040), Color.FromArgb(-10594464)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-16750145), Color.FromArgb(-6497025)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-5928121), Color.FromArgb(-3918)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-6275969), Color.FromArgb(-19733)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-9396699), Color.FromArgb(-1572949)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-12676392), Color.FromArgb(-3475457)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-4019351), Color.FromArgb(-40)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-3968856), Color.FromArgb(-9985)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-6964387), Color.FromArgb(-65580)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-7420177), Color.FromArgb(-393217)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-2043477), Color.FromArgb(-2)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-2182961), Color.FromArgb(-257)),
new Tuple<string, Color, Color>("Chameleon", Color.FromArgb(-4007779), Color.FromArgb(-4)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-3054775), Color.FromArgb(-6406616)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-3361792), Color.FromArgb(-7373312)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-7557714), Color.FromArgb(-10780543)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-7570576), Color.FromArgb(-10332594)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-7360372), Color.FromArgb(-10648742)),
new Tuple<string, Color, Color>("Civic", Color.FromArgb(-3043255), Color.FromArgb(-6396632)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-13786433), Color.FromArgb(-14716538)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-2482392), Color.FromArgb(-6744548)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-1350629), Color.FromArgb(-5683953)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-13016163), Color.FromArgb(-14138002)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-12104840), Color.FromArgb(-13487020)),
new Tuple<string, Color, Color>("Concourse", Color.FromArgb(-8569782), Color.FromArgb(-11064780)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-11566659), Color.FromArgb(-13411704)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-4173747), Color.FromArgb(-7654351)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-6571175), Color.FromArgb(-9467592)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-8362846), Color.FromArgb(-10926733)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-11817786), Color.FromArgb(-13730671)),
new Tuple<string, Color, Color>("Default", Color.FromArgb(-551354), Color.FromArgb(-2792183)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-2930665), Color.FromArgb(-7065072)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-6607585), Color.FromArgb(-9691370)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-6123926), Color.FromArgb(-9149368)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-6987183), Color.FromArgb(-9943751)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-7240571), Color.FromArgb(-10068900)),
new Tuple<string, Color, Color>("Equity", Color.FromArgb(-8037027), Color.FromArgb(-10665663)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-15765562), Color.FromArgb(-16101749)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-16736807), Color.FromArgb(-16748904)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-16002855), Color.FromArgb(-16215400)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-15675493), Color.FromArgb(-16019092)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-8598942), Color.FromArgb(-11559627)),
new Tuple<string, Color, Color>("Flow", Color.FromArgb(-5914039), Color.FromArgb(-9008081)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-9264266), Color.FromArgb(-11700912)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-5190480), Color.FromArgb(-9724053)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-5714473), Color.FromArgb(-10903373)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-4145489), Color.FromArgb(-7369615)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-3226217), Color.FromArgb(-5596336)),
new Tuple<string, Color, Color>("Foundry", Color.FromArgb(-1525833), Color.FromArgb(-3516071)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-2236963), Color.FromArgb(-6579301)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-5066062), Color.FromArgb(-8553091)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-6908266), Color.FromArgb(-9868951)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-8355712), Color.FromArgb(-10855846)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-10526881), Color.FromArgb(-12434878)),
new Tuple<string, Color, Color>("Grayscale", Color.FromArgb(-11711155), Color.FromArgb(-13224394)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-11231687), Color.FromArgb(-13279197)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-7686093), Color.FromArgb(-10585054)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-4141254), Color.FromArgb(-7761110)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-16607626), Color.FromArgb(-16688826)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-11881020), Color.FromArgb(-13402745)),
new Tuple<string, Color, Color>("Green", Color.FromArgb(-16152143), Color.FromArgb(-16295051)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-6698184), Color.FromArgb(-9662937)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-10246857), Color.FromArgb(-12621789)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-13129873), Color.FromArgb(-14455957)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-12271197), Color.FromArgb(-13663121)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-11619377), Color.FromArgb(-13074285)),
new Tuple<string, Color, Color>("Green Yellow", Color.FromArgb(-11418631), Color.FromArgb(-12675908)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-7425051), Color.FromArgb(-4401157)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-1732967), Color.FromArgb(-279356)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-3632428), Color.FromArgb(-1391374)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-6646819), Color.FromArgb(-3882762)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-1986169), Color.FromArgb(-271684)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-2501757), Color.FromArgb(-592959)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-6169719), Color.FromArgb(-3147585)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-7679284), Color.FromArgb(-3934993)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-7686446), Color.FromArgb(-3939596)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-5007483), Color.FromArgb(-2768458)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-2197627), Color.FromArgb(-1071952)),
new Tuple<string, Color, Color>("In A Fog", Color.FromArgb(-6500981), Color.FromArgb(-3610691)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-12481869), Color.FromArgb(-13869705)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-5851353), Color.FromArgb(-9471462)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-617984), Color.FromArgb(-4559872)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-8158333), Color.FromArgb(-12105913)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-81146), Color.FromArgb(-4091387)),
new Tuple<string, Color, Color>("Marquee", Color.FromArgb(-1486041), Color.FromArgb(-6079459)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-7031086), Color.FromArgb(-11894096)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-2260921), Color.FromArgb(-5417696)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-5919871), Color.FromArgb(-8880556)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-2575780), Color.FromArgb(-5339862)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-8673379), Color.FromArgb(-11437455)),
new Tuple<string, Color, Color>("Median", Color.FromArgb(-6910836), Color.FromArgb(-9805471)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-8400581), Color.FromArgb(-10971100)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-1436294), Color.FromArgb(-6025387)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-83958), Color.FromArgb(-4685055)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-16732708), Color.FromArgb(-16746086)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-9205048), Color.FromArgb(-12691298)),
new Tuple<string, Color, Color>("Metro", Color.FromArgb(-15027297), Color.FromArgb(-15565457)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-1004288), Color.FromArgb(-5736192)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-10439220), Color.FromArgb(-13399905)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-1676163), Color.FromArgb(-3530182)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-9717907), Color.FromArgb(-12416700)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-1538479), Color.FromArgb(-4041446)),
new Tuple<string, Color, Color>("Module", Color.FromArgb(-3782585), Color.FromArgb(-7328467)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-3239394), Color.FromArgb(-1065896)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-10049527), Color.FromArgb(-7157437)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-3650533), Color.FromArgb(-1411512)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-3625670), Color.FromArgb(-600756)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-8927418), Color.FromArgb(-7279022)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-6800873), Color.FromArgb(-4499919)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-16742400), Color.FromArgb(-14767333)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-6381312), Color.FromArgb(-3882496)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-13131919), Color.FromArgb(-12008819)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-3232664), Color.FromArgb(-1258874)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-9191232), Color.FromArgb(-8068171)),
new Tuple<string, Color, Color>("Nature Colors", Color.FromArgb(-1404045), Color.FromArgb(-20587)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-15312968), Color.FromArgb(-10574338)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-4974972), Color.FromArgb(-694839)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-14506768), Color.FromArgb(-9444097)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-6484822), Color.FromArgb(-2145810)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-9857320), Color.FromArgb(-5385473)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-2724426), Color.FromArgb(-21018)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-9059858), Color.FromArgb(-4526341)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-3772978), Color.FromArgb(-747267)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-6767891), Color.FromArgb(-2692865)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-1205292), Color.FromArgb(-10510)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-5974543), Color.FromArgb(-2296067)),
new Tuple<string, Color, Color>("Northern Lights", Color.FromArgb(-2122521), Color.FromArgb(-341249)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-11566659), Color.FromArgb(-13411704)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-4173747), Color.FromArgb(-7654351)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-6571175), Color.FromArgb(-9467592)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-8362846), Color.FromArgb(-10926733)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-11817786), Color.FromArgb(-13730671)),
new Tuple<string, Color, Color>("Office", Color.FromArgb(-551354), Color.FromArgb(-2792183)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-10773547), Color.FromArgb(-12488551)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-1213135), Color.FromArgb(-5284828)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-5921371), Color.FromArgb(-9934744)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-16384), Color.FromArgb(-3894528)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-12291388), Color.FromArgb(-13676665)),
new Tuple<string, Color, Color>("Office 2013", Color.FromArgb(-9392825), Color.FromArgb(-11898833)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-4702872), Color.FromArgb(-8311991)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-5478725), Color.FromArgb(-8503668)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-2200522), Color.FromArgb(-5879781)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-412103), Color.FromArgb(-3110394)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-3183196), Color.FromArgb(-5884043)),
new Tuple<string, Color, Color>("Opulent", Color.FromArgb(-357059), Color.FromArgb(-2859771)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-1801454), Color.FromArgb(-5742579)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-4368340), Color.FromArgb(-8242145)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-7973312), Color.FromArgb(-11981021)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-6585513), Color.FromArgb(-10596555)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-4014976), Color.FromArgb(-7896487)),
new Tuple<string, Color, Color>("Orange", Color.FromArgb(-7036792), Color.FromArgb(-10722476)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-1553374), Color.FromArgb(-5622247)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-6607585), Color.FromArgb(-10610158)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-6123926), Color.FromArgb(-10069693)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-6987183), Color.FromArgb(-10929359)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-7240571), Color.FromArgb(-11252403)),
new Tuple<string, Color, Color>("Orange Red", Color.FromArgb(-8037027), Color.FromArgb(-11979981)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-96713), Color.FromArgb(-2664959)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-9070375), Color.FromArgb(-13475401)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-5034986), Color.FromArgb(-8577265)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-668371), Color.FromArgb(-4023031)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-5326123), Color.FromArgb(-10323539)),
new Tuple<string, Color, Color>("Oriel", Color.FromArgb(-8946556), Color.FromArgb(-11315364)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-9274205), Color.FromArgb(-11709067)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-6309683), Color.FromArgb(-11041880)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-2958726), Color.FromArgb(-5260748)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-337286), Color.FromArgb(-607218)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-4684686), Color.FromArgb(-7645114)),
new Tuple<string, Color, Color>("Origin", Color.FromArgb(-7441558), Color.FromArgb(-10268598)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-5917294), Color.FromArgb(-9140131)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-809913), Color.FromArgb(-3246579)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-1590231), Color.FromArgb(-5535469)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-3108185), Color.FromArgb(-5420180)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-6519360), Color.FromArgb(-9810538)),
new Tuple<string, Color, Color>("Paper", Color.FromArgb(-8347966), Color.FromArgb(-11965032)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-2333874), Color.FromArgb(-1080721)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-13990722), Color.FromArgb(-12345124)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-1131206), Color.FromArgb(-796311)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-8008103), Color.FromArgb(-6101895)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-7353100), Color.FromArgb(-3609857)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-1407935), Color.FromArgb(-285848)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-7245384), Color.FromArgb(-5600047)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-5460820), Color.FromArgb(-1842205)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-11158053), Color.FromArgb(-9380370)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-13641823), Color.FromArgb(-12456288)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-3757442), Color.FromArgb(-1784687)),
new Tuple<string, Color, Color>("Pastel Kit", Color.FromArgb(-3308602), Color.FromArgb(-2380576)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-5951473), Color.FromArgb(-9953782)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-2795498), Color.FromArgb(-6734320)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-26587), Color.FromArgb(-5935588)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-5137283), Color.FromArgb(-9083053)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-8429742), Color.FromArgb(-12439253)),
new Tuple<string, Color, Color>("Red", Color.FromArgb(-5079735), Color.FromArgb(-9088463)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-1553374), Color.FromArgb(-5622247)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-17081), Color.FromArgb(-3895242)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-4830938), Color.FromArgb(-8769511)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-31705), Color.FromArgb(-3906529)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-3368704), Color.FromArgb(-7247360)),
new Tuple<string, Color, Color>("Red Orange", Color.FromArgb(-5102080), Color.FromArgb(-9103616)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-1888879), Color.FromArgb(-5758613)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-3657524), Color.FromArgb(-7527791)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-11622692), Color.FromArgb(-13010272)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-12093977), Color.FromArgb(-13346646)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-7769631), Color.FromArgb(-10201947)),
new Tuple<string, Color, Color>("Red Violet", Color.FromArgb(-2799757), Color.FromArgb(-6736813)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-11638840), Color.FromArgb(-13219444)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-10564365), Color.FromArgb(-12084297)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-5772718), Color.FromArgb(-8540866)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-10629457), Color.FromArgb(-12414597)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-32735), Color.FromArgb(-3907559)),
new Tuple<string, Color, Color>("Slipstream", Color.FromArgb(-966364), Color.FromArgb(-4903141)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-13069913), Color.FromArgb(-14195339)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-83958), Color.FromArgb(-4685055)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-3986130), Color.FromArgb(-7856096)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-8082893), Color.FromArgb(-10717404)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-6929659), Color.FromArgb(-9883901)),
new Tuple<string, Color, Color>("Solstice", Color.FromArgb(-12100979), Color.FromArgb(-13484189)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-9527120), Color.FromArgb(-12094590)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-3363062), Color.FromArgb(-7374073)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-7501404), Color.FromArgb(-10462089)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-9140896), Color.FromArgb(-11444925)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-6385037), Color.FromArgb(-9345202)),
new Tuple<string, Color, Color>("Technic", Color.FromArgb(-8485747), Color.FromArgb(-10986397)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-3320269), Color.FromArgb(-1145499)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-6127036), Color.FromArgb(-3692953)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-4036596), Color.FromArgb(-1731809)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-940662), Color.FromArgb(-11588)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-2176129), Color.FromArgb(-462901)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-1264302), Color.FromArgb(-7268)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-2127247), Color.FromArgb(-677228)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-4678554), Color.FromArgb(-2507383)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-2847164), Color.FromArgb(-1002658)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-29116), Color.FromArgb(-5924)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-727114), Color.FromArgb(-132639)),
new Tuple<string, Color, Color>("Terracotta Pie", Color.FromArgb(-336731), Color.FromArgb(-3633)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-12621669), Color.FromArgb(-14595460)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-6471619), Color.FromArgb(-8510944)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-8480441), Color.FromArgb(-10520279)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-9940860), Color.FromArgb(-11914394)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-12874590), Color.FromArgb(-14783102)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-3442121), Color.FromArgb(-5810411)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-11632452), Color.FromArgb(-13935465)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-4239540), Color.FromArgb(-6673367)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-6636968), Color.FromArgb(-9071308)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-8428639), Color.FromArgb(-10731395)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-11883579), Color.FromArgb(-14252385)),
new Tuple<string, Color, Color>("The Mixed", Color.FromArgb(-617147), Color.FromArgb(-3445988)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-10375392), Color.FromArgb(-3673438)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-5741568), Color.FromArgb(-470399)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-4479744), Color.FromArgb(-378)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-14374895), Color.FromArgb(-5377119)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-8535040), Color.FromArgb(-2162791)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-16734135), Color.FromArgb(-6424893)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-6125824), Color.FromArgb(-859247)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-6477056), Color.FromArgb(-871290)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-5911979), Color.FromArgb(-1114164)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-11944580), Color.FromArgb(-3867941)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-4287689), Color.FromArgb(-269133)),
new Tuple<string, Color, Color>("The Trees", Color.FromArgb(-2635979), Color.FromArgb(-318)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-1007058), Color.FromArgb(-4492019)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-5938098), Color.FromArgb(-9157065)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-4879488), Color.FromArgb(-7775408)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-3958675), Color.FromArgb(-6854082)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-6187660), Color.FromArgb(-9147826)),
new Tuple<string, Color, Color>("Trek", Color.FromArgb(-4098775), Color.FromArgb(-7908835)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-11316086), Color.FromArgb(-12960927)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-12353402), Color.FromArgb(-13673890)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-6271581), Color.FromArgb(-9423246)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-3906259), Color.FromArgb(-7780576)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-7643843), Color.FromArgb(-10403541)),
new Tuple<string, Color, Color>("Urban", Color.FromArgb(-10710347), Color.FromArgb(-12818557)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-51060), Color.FromArgb(-2490276)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-1834919), Color.FromArgb(-6291394)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-6553473), Color.FromArgb(-9633703)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-9961345), Color.FromArgb(-11992999)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-16753709), Color.FromArgb(-16760684)),
new Tuple<string, Color, Color>("Verve", Color.FromArgb(-16763746), Color.FromArgb(-16767889)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-5405498), Color.FromArgb(-8889207)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-7895865), Color.FromArgb(-10527348)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-10652774), Color.FromArgb(-13023394)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-9857105), Color.FromArgb(-12295310)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-8082250), Color.FromArgb(-10914694)),
new Tuple<string, Color, Color>("Violet", Color.FromArgb(-9469565), Color.FromArgb(-12827065)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-7198833), Color.FromArgb(-11135147)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-6596653), Color.FromArgb(-9617514)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-9085479), Color.FromArgb(-11254882)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-10068296), Color.FromArgb(-12238724)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-12212755), Color.FromArgb(-13337425)),
new Tuple<string, Color, Color>("Violet II", Color.FromArgb(-10911013), Color.FromArgb(-13217916)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-13816), Color.FromArgb(-3892473)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-486627), Color.FromArgb(-4428010)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-3240642), Color.FromArgb(-7249363)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-1282026), Color.FromArgb(-5287151)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-1685469), Color.FromArgb(-5622501)),
new Tuple<string, Color, Color>("Yellow", Color.FromArgb(-6526358), Color.FromArgb(-10469055)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-1007058), Color.FromArgb(-4884444)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-5938098), Color.FromArgb(-9945294)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-4879488), Color.FromArgb(-8954795)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-3958675), Color.FromArgb(-7902901)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-6187660), Color.FromArgb(-10068406)),
new Tuple<string, Color, Color>("Yellow Orange", Color.FromArgb(-4098775), Color.FromArgb(-8106211))           
        };
    }
}
