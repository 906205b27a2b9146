/*
 * Supplies one shared RenderPen per named System.Drawing.Color, exposed as a static property per
 * color and cached in that color's own volatile field. A field stays null until its property is
 * first read. On that read the getter builds a RenderPen from the matching Color and stores it,
 * and later reads return the stored instance instead of allocating. The getters come in two
 * shapes: one copies the field into a local, writes inside a do-while that re-reads the field, and
 * returns the local; the other tests the field, assigns it, and returns the field read again.
 * Neither shape takes a lock, so racing first reads can each build a pen, while volatile lets any
 * thread that sees a non-null field also see a fully constructed pen. No getter reads another
 * color's field, so the properties can be used in any order.
 */
using System.Collections.Generic;
using System.Reflection;

namespace BRARIVIA.Rendering.Tools
{
    /// <summary>
    /// 绘图笔对象
    /// </summary>
    public static class RenderPens
    {
        /// <summary>
        /// Each of these volatile fields caches the pen for one named color. It is null until its
        /// property is first read, and nothing in this class sets it back to null. Because the
        /// fields are volatile, a thread that reads a non-null reference also sees the pen's
        /// construction completed, which the lock-free getters depend on.
        /// </summary>
        private static volatile RenderPen aliceBluePen;
        private static volatile RenderPen antiqueWhitePen;
        private static volatile RenderPen aquaPen;
        private static volatile RenderPen aquamarinePen;
        private static volatile RenderPen azurePen;
        private static volatile RenderPen beigePen;
        private static volatile RenderPen bisquePen;
        private static volatile RenderPen blackPen;
        private static volatile RenderPen blanchedAlmondPen;
        private static volatile RenderPen bluePen;
        private static volatile RenderPen blueVioletPen;
        private static volatile RenderPen brownPen;
        private static volatile RenderPen burlyWoodPen;
        private static volatile RenderPen cadetBluePen;
        private static volatile RenderPen chartreusePen;
        private static volatile RenderPen chocolatePen;
        private static volatile RenderPen coralPen;
        private static volatile RenderPen cornflowerBluePen;
        private static volatile RenderPen cornsilkPen;
        private static volatile RenderPen crimsonPen;
        private static volatile RenderPen cyanPen;
        /// <summary>
        /// The fields from darkBluePen through maroonPen, and from mediumBluePen through
        /// turquoisePen, back getters of the check-assign-return shape. The other fields back
        /// getters that read the field into a local before testing it.
        /// </summary>
        private static volatile RenderPen darkBluePen;
        private static volatile RenderPen darkCyanPen;
        private static volatile RenderPen darkGoldenrodPen;
        private static volatile RenderPen darkGrayPen;
        private static volatile RenderPen darkGreenPen;
        private static volatile RenderPen darkKhakiPen;
        private static volatile RenderPen darkMagentaPen;
        private static volatile RenderPen darkOliveGreenPen;
        private static volatile RenderPen darkOrangePen;
        private static volatile RenderPen darkOrchidPen;
        private static volatile RenderPen darkRedPen;
        private static volatile RenderPen darkSalmonPen;
        private static volatile RenderPen darkSeaGreenPen;
        private static volatile RenderPen darkSlateBluePen;
        private static volatile RenderPen darkSlateGrayPen;
        private static volatile RenderPen darkTurquoisePen;
        private static volatile RenderPen darkVioletPen;
        private static volatile RenderPen deepPinkPen;
        private static volatile RenderPen deepSkyBluePen;
        private static volatile RenderPen dimGrayPen;
        private static volatile RenderPen dodgerBluePen;
        private static volatile RenderPen firebrickPen;
        private static volatile RenderPen floralWhitePen;
        private static volatile RenderPen forestGreenPen;
        private static volatile RenderPen fuchsiaPen;
        private static volatile RenderPen gainsboroPen;
        private static volatile RenderPen ghostWhitePen;
        private static volatile RenderPen goldPen;
        private static volatile RenderPen goldenrodPen;
        private static volatile RenderPen grayPen;
        private static volatile RenderPen greenPen;
        private static volatile RenderPen greenYellowPen;
        private static volatile RenderPen honeydewPen;
        private static volatile RenderPen hotPinkPen;
        private static volatile RenderPen indianRedPen;
        private static volatile RenderPen indigoPen;
        private static volatile RenderPen ivoryPen;
        private static volatile RenderPen khakiPen;
        private static volatile RenderPen lavenderPen;
        private static volatile RenderPen lavenderBlushPen;
        private static volatile RenderPen lawnGreenPen;
        private static volatile RenderPen lemonChiffonPen;
        private static volatile RenderPen lightBluePen;
        private static volatile RenderPen lightCoralPen;
        private static volatile RenderPen lightCyanPen;
        private static volatile RenderPen lightGoldenrodYellowPen;
        private static volatile RenderPen lightGrayPen;
        private static volatile RenderPen lightGreenPen;
        private static volatile RenderPen lightPinkPen;
        private static volatile RenderPen lightSalmonPen;
        private static volatile RenderPen lightSeaGreenPen;
        private static volatile RenderPen lightSkyBluePen;
        private static volatile RenderPen lightSlateGrayPen;
        private static volatile RenderPen lightSteelBluePen;
        private static volatile RenderPen lightYellowPen;
        private static volatile RenderPen limePen;
        private static volatile RenderPen limeGreenPen;
        private static volatile RenderPen linenPen;
        private static volatile RenderPen magentaPen;
        private static volatile RenderPen maroonPen;
        /// <summary>
        /// mediumAquamarinePen sits among the check-assign fields, but its getter uses the
        /// local-copy do-while shape.
        /// </summary>
        private static volatile RenderPen mediumAquamarinePen;
        private static volatile RenderPen mediumBluePen;
        private static volatile RenderPen mediumOrchidPen;
        private static volatile RenderPen mediumPurplePen;
        private static volatile RenderPen mediumSeaGreenPen;
        private static volatile RenderPen mediumSlateBluePen;
        private static volatile RenderPen mediumSpringGreenPen;
        private static volatile RenderPen mediumTurquoisePen;
        private static volatile RenderPen mediumVioletRedPen;
        private static volatile RenderPen midnightBluePen;
        private static volatile RenderPen mintCreamPen;
        private static volatile RenderPen mistyRosePen;
        private static volatile RenderPen moccasinPen;
        private static volatile RenderPen navajoWhitePen;
        private static volatile RenderPen navyPen;
        private static volatile RenderPen oldLacePen;
        private static volatile RenderPen olivePen;
        private static volatile RenderPen oliveDrabPen;
        private static volatile RenderPen orangePen;
        private static volatile RenderPen orangeRedPen;
        private static volatile RenderPen orchidPen;
        private static volatile RenderPen paleGoldenrodPen;
        private static volatile RenderPen paleGreenPen;
        private static volatile RenderPen paleTurquoisePen;
        private static volatile RenderPen paleVioletRedPen;
        private static volatile RenderPen papayaWhipPen;
        private static volatile RenderPen peachPuffPen;
        private static volatile RenderPen peruPen;
        private static volatile RenderPen pinkPen;
        private static volatile RenderPen plumPen;
        private static volatile RenderPen powderBluePen;
        private static volatile RenderPen purplePen;
        private static volatile RenderPen redPen;
        private static volatile RenderPen rosyBrownPen;
        private static volatile RenderPen royalBluePen;
        private static volatile RenderPen saddleBrownPen;
        private static volatile RenderPen salmonPen;
        private static volatile RenderPen sandyBrownPen;
        private static volatile RenderPen seaGreenPen;
        private static volatile RenderPen seaShellPen;
        private static volatile RenderPen siennaPen;
        private static volatile RenderPen silverPen;
        private static volatile RenderPen skyBluePen;
        private static volatile RenderPen slateBluePen;
        private static volatile RenderPen slateGrayPen;
        private static volatile RenderPen snowPen;
        private static volatile RenderPen springGreenPen;
        private static volatile RenderPen steelBluePen;
        private static volatile RenderPen tanPen;
        private static volatile RenderPen tealPen;
        private static volatile RenderPen thistlePen;
        private static volatile RenderPen tomatoPen;
        /// <summary>
        /// Holds the pen built from Color.Transparent, whose alpha component is zero.
        /// </summary>
        private static volatile RenderPen transparentPen;
        private static volatile RenderPen turquoisePen;
        private static volatile RenderPen violetPen;
        private static volatile RenderPen wheatPen;
        private static volatile RenderPen whitePen;
        private static volatile RenderPen whiteSmokePen;
        private static volatile RenderPen yellowPen;
        private static volatile RenderPen yellowGreenPen;
        private static readonly object syncRoot = new object();
        private readonly static Dictionary<int, PropertyInfo> propertyCache = new Dictionary<int, PropertyInfo>();
        private readonly static Dictionary<int, RenderPen> penCache = new Dictionary<int, RenderPen>();

        /// <summary>
        /// Alice蓝
        /// </summary>
        public static RenderPen AliceBlue
        {
            // Creates the AliceBlue pen on the first read and returns that cached instance on each
            // later read, unless several first reads race.
            get
            {
                // Reading the volatile field once into a local makes the null test and the return
                // below use the same snapshot, so a write by another thread between them cannot
                // change what this call returns.
                RenderPen renderPen = RenderPens.aliceBluePen;
                // A non-null snapshot means an earlier call already published a pen. The branch is
                // then skipped and that pen is returned without allocating.
                if (renderPen == null)
                {
                    // The loop writes the field and then re-reads it. Each write stores a
                    // reference produced by new, which is never null in C#, so the condition is
                    // false after the first pass.
                    do
                    {
                        // If two threads both saw null, each builds its own pen here and each gets
                        // its own pen back.
                        renderPen = new RenderPen(System.Drawing.Color.AliceBlue);
                        // Writing through the volatile field publishes the fully constructed pen
                        // to other threads. If another thread also writes, later calls see
                        // whichever write landed last.
                        RenderPens.aliceBluePen = renderPen;
                    } while (RenderPens.aliceBluePen == null);
                }
                // Returns the local rather than the field, so a caller that raced here keeps the
                // pen it built even if another thread's write has since replaced the field.
                return renderPen;
            }
        }
        /// <summary>
        /// 古董白颜色
        /// </summary>
        public static RenderPen AntiqueWhite
        {
            // Works like AliceBlue: the first read allocates a pen for Color.AntiqueWhite and
            // publishes it, and reads after publication skip the branch and return the cached
            // reference.
            get
            {
                RenderPen renderPen = RenderPens.antiqueWhitePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.AntiqueWhite);
                        RenderPens.antiqueWhitePen = renderPen;
                    } while (RenderPens.antiqueWhitePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 水色
        /// </summary>
        public static RenderPen Aqua
        {
            // Color.Aqua and Color.Cyan have the same ARGB value in System.Drawing, but aquaPen
            // and cyanPen are separate fields. Aqua and Cyan therefore hand out two distinct pen
            // instances of equal color.
            get
            {
                RenderPen renderPen = RenderPens.aquaPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Aqua);
                        RenderPens.aquaPen = renderPen;
                    } while (RenderPens.aquaPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 碧绿色
        /// </summary>
        public static RenderPen Aquamarine
        {
            get
            {
                RenderPen renderPen = RenderPens.aquamarinePen;
                if (renderPen == null)
                {
                    do
                    {
                        // If the RenderPen constructor throws, the field is never written and the
                        // exception reaches the caller. The next read of Aquamarine finds null
                        // again and retries construction.
                        renderPen = new RenderPen(System.Drawing.Color.Aquamarine);
                        RenderPens.aquamarinePen = renderPen;
                    } while (RenderPens.aquamarinePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// Azure蓝（天蓝）
        /// </summary>
        public static RenderPen Azure
        {
            get
            {
                // Once a pen is cached, a call costs one volatile read into this local. The branch
                // below runs only while azurePen is still null.
                RenderPen renderPen = RenderPens.azurePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Azure);
                        RenderPens.azurePen = renderPen;
                    } while (RenderPens.azurePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 米色
        /// </summary>
        public static RenderPen Beige
        {
            // Reading Beige creates only beigePen and touches no other color's field, so pens are
            // created one at a time as their properties are first used.
            get
            {
                RenderPen renderPen = RenderPens.beigePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Beige);
                        RenderPens.beigePen = renderPen;
                    } while (RenderPens.beigePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 饼干
        /// </summary>
        public static RenderPen Bisque
        {
            get
            {
                RenderPen renderPen = RenderPens.bisquePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Bisque);
                        RenderPens.bisquePen = renderPen;
                    } while (RenderPens.bisquePen == null);
                }
                // Returns the local snapshot. That is either the pen already found in the field or
                // the one this call just constructed.
                return renderPen;
            }
        }
        /// <summary>
        /// 漆黑
        /// </summary>
        public static RenderPen Black
        {
            // Once built, the black pen stays referenced by the static field for the life of the
            // process, because nothing in this class clears blackPen.
            get
            {
                RenderPen renderPen = RenderPens.blackPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Black);
                        RenderPens.blackPen = renderPen;
                    } while (RenderPens.blackPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// Almond白（和式点心）
        /// </summary>
        public static RenderPen BlanchedAlmond
        {
            get
            {
                RenderPen renderPen = RenderPens.blanchedAlmondPen;
                if (renderPen == null)
                {
                    do
                    {
                        // Allocation happens only on the path where the snapshot was null. A
                        // caller that arrives after publication never reaches this constructor.
                        renderPen = new RenderPen(System.Drawing.Color.BlanchedAlmond);
                        RenderPens.blanchedAlmondPen = renderPen;
                    } while (RenderPens.blanchedAlmondPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 蓝色
        /// </summary>
        public static RenderPen Blue
        {
            get
            {
                // Taking the snapshot before the test keeps the test and the return consistent:
                // both act on the value of bluePen read at this point.
                RenderPen renderPen = RenderPens.bluePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Blue);
                        RenderPens.bluePen = renderPen;
                    } while (RenderPens.bluePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 蓝紫色
        /// </summary>
        public static RenderPen BlueViolet
        {
            get
            {
                RenderPen renderPen = RenderPens.blueVioletPen;
                if (renderPen == null)
                {
                    do
                    {
                        // The do-while checks blueVioletPen after writing it. Because new never
                        // yields null, that check fails and control leaves the loop after one
                        // pass.
                        renderPen = new RenderPen(System.Drawing.Color.BlueViolet);
                        RenderPens.blueVioletPen = renderPen;
                    } while (RenderPens.blueVioletPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 棕色
        /// </summary>
        public static RenderPen Brown
        {
            get
            {
                RenderPen renderPen = RenderPens.brownPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Brown);
                        RenderPens.brownPen = renderPen;
                    } while (RenderPens.brownPen == null);
                }
                // Two threads that both find brownPen null each return the pen they built. Only
                // one of those pens stays in the field for later callers.
                return renderPen;
            }
        }
        /// <summary>
        /// 原木色
        /// </summary>
        public static RenderPen BurlyWood
        {
            get
            {
                RenderPen renderPen = RenderPens.burlyWoodPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.BurlyWood);
                        // The volatile write publishes the completed pen, so another thread that
                        // then reads burlyWoodPen as non-null sees a fully constructed object.
                        RenderPens.burlyWoodPen = renderPen;
                    } while (RenderPens.burlyWoodPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 军服蓝
        /// </summary>
        public static RenderPen CadetBlue
        {
            // Built on first read from Color.CadetBlue. After that, every caller of this property
            // receives the same shared reference.
            get
            {
                RenderPen renderPen = RenderPens.cadetBluePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.CadetBlue);
                        RenderPens.cadetBluePen = renderPen;
                    } while (RenderPens.cadetBluePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 淡黄绿色（查特酒绿）
        /// </summary>
        public static RenderPen Chartreuse
        {
            get
            {
                RenderPen renderPen = RenderPens.chartreusePen;
                if (renderPen == null)
                {
                    do
                    {
                        // Changing the Color passed here changes the pen that every Chartreuse
                        // caller shares, since all of them read the one cached instance.
                        renderPen = new RenderPen(System.Drawing.Color.Chartreuse);
                        RenderPens.chartreusePen = renderPen;
                    } while (RenderPens.chartreusePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// Chocolate巧克力
        /// </summary>
        public static RenderPen Chocolate
        {
            get
            {
                // Because the local is what gets returned, this getter reads chocolatePen at most
                // twice: once here and once in the loop condition after its own write.
                RenderPen renderPen = RenderPens.chocolatePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Chocolate);
                        RenderPens.chocolatePen = renderPen;
                    } while (RenderPens.chocolatePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 珊瑚色
        /// </summary>
        public static RenderPen Coral
        {
            // A failing RenderPen construction leaves coralPen null and passes the exception to
            // the caller. A later read of Coral starts construction over.
            get
            {
                RenderPen renderPen = RenderPens.coralPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Coral);
                        RenderPens.coralPen = renderPen;
                    } while (RenderPens.coralPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 矢车菊蓝
        /// </summary>
        public static RenderPen CornflowerBlue
        {
            get
            {
                RenderPen renderPen = RenderPens.cornflowerBluePen;
                if (renderPen == null)
                {
                    do
                    {
                        // Construction sits inside the null branch so that reads after the first
                        // use allocate nothing.
                        renderPen = new RenderPen(System.Drawing.Color.CornflowerBlue);
                        RenderPens.cornflowerBluePen = renderPen;
                    } while (RenderPens.cornflowerBluePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 玉米穗黄
        /// </summary>
        public static RenderPen Cornsilk
        {
            get
            {
                // The snapshot is null only before the first successful publication. After that,
                // this test passes for every caller and the stored pen is reused.
                RenderPen renderPen = RenderPens.cornsilkPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Cornsilk);
                        RenderPens.cornsilkPen = renderPen;
                    } while (RenderPens.cornsilkPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 深红色
        /// </summary>
        public static RenderPen Crimson
        {
            get
            {
                RenderPen renderPen = RenderPens.crimsonPen;
                if (renderPen == null)
                {
                    do
                    {
                        // The pen is built from System.Drawing.Color.Crimson, matching the
                        // property name. Mixing up the Color here would give every caller of
                        // Crimson the wrong color.
                        renderPen = new RenderPen(System.Drawing.Color.Crimson);
                        RenderPens.crimsonPen = renderPen;
                    } while (RenderPens.crimsonPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 青色
        /// </summary>
        public static RenderPen Cyan
        {
            // Cyan has the same ARGB value as Color.Aqua, yet this property caches its own pen in
            // cyanPen, separate from aquaPen.
            get
            {
                RenderPen renderPen = RenderPens.cyanPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Cyan);
                        RenderPens.cyanPen = renderPen;
                    } while (RenderPens.cyanPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 深蓝色
        /// </summary>
        public static RenderPen DarkBlue
        {
            // This getter uses the shorter lazy shape: test the field, create the pen if the field
            // is null, then return the field read again instead of a local copy.
            get
            {
                // A null field means no pen has been published for DarkBlue yet. Otherwise the
                // existing pen is reused without allocating.
                if (RenderPens.darkBluePen == null)
                {
                    // Writes the new pen straight into the volatile field. Two threads that pass
                    // the null test together each construct a pen, and the later write wins.
                    darkBluePen = new RenderPen(System.Drawing.Color.DarkBlue);
                }
                // Reads the field a second time, so a racing caller may return a pen that another
                // thread wrote rather than the one it built itself.
                return RenderPens.darkBluePen;
            }
        }
        /// <summary>
        /// 深青色
        /// </summary>
        public static RenderPen DarkCyan
        {
            // Creates the DarkCyan pen on the first read. Afterwards the field is non-null, so the
            // null test fails and the cached pen is returned.
            get
            {
                if (RenderPens.darkCyanPen == null)
                {
                    darkCyanPen = new RenderPen(System.Drawing.Color.DarkCyan);
                }
                return RenderPens.darkCyanPen;
            }
        }
        /// <summary>
        /// 暗金菊
        /// </summary>
        public static RenderPen DarkGoldenrod
        {
            get
            {
                if (RenderPens.darkGoldenrodPen == null)
                {
                    // If this constructor throws, darkGoldenrodPen stays null and the exception
                    // propagates. The next DarkGoldenrod read tries again.
                    darkGoldenrodPen = new RenderPen(System.Drawing.Color.DarkGoldenrod);
                }
                return RenderPens.darkGoldenrodPen;
            }
        }
        /// <summary>
        /// Gray深灰色
        /// </summary>
        public static RenderPen DarkGray
        {
            // In System.Drawing, Color.DarkGray is lighter than Color.Gray, so this pen draws
            // lighter than the one from the Gray property despite its name.
            get
            {
                if (RenderPens.darkGrayPen == null)
                {
                    darkGrayPen = new RenderPen(System.Drawing.Color.DarkGray);
                }
                return RenderPens.darkGrayPen;
            }
        }
        /// <summary>
        /// 深绿色
        /// </summary>
        public static RenderPen DarkGreen
        {
            get
            {
                if (RenderPens.darkGreenPen == null)
                {
                    // Runs only while darkGreenPen is null. Once the field holds a pen, every
                    // later call skips straight to the return.
                    darkGreenPen = new RenderPen(System.Drawing.Color.DarkGreen);
                }
                return RenderPens.darkGreenPen;
            }
        }
        /// <summary>
        /// 深卡叽布
        /// </summary>
        public static RenderPen DarkKhaki
        {
            get
            {
                if (RenderPens.darkKhakiPen == null)
                {
                    darkKhakiPen = new RenderPen(System.Drawing.Color.DarkKhaki);
                }
                // Returns whatever darkKhakiPen holds now. After the first read completes, that is
                // always the pen published by the first successful construction or by the last
                // racing write.
                return RenderPens.darkKhakiPen;
            }
        }
        /// <summary>
        /// 深洋红色
        /// </summary>
        public static RenderPen DarkMagenta
        {
            // Reading DarkMagenta creates only darkMagentaPen. Other colors' pens are not created
            // as a side effect.
            get
            {
                if (RenderPens.darkMagentaPen == null)
                {
                    darkMagentaPen = new RenderPen(System.Drawing.Color.DarkMagenta);
                }
                return RenderPens.darkMagentaPen;
            }
        }
        /// <summary>
        /// 深橄榄绿
        /// </summary>
        public static RenderPen DarkOliveGreen
        {
            get
            {
                if (RenderPens.darkOliveGreenPen == null)
                {
                    // No local copy is taken, so the null test and the return are two separate
                    // volatile reads of darkOliveGreenPen.
                    darkOliveGreenPen = new RenderPen(System.Drawing.Color.DarkOliveGreen);
                }
                return RenderPens.darkOliveGreenPen;
            }
        }
        /// <summary>
        /// 深橙色
        /// </summary>
        public static RenderPen DarkOrange
        {
            get
            {
                if (RenderPens.darkOrangePen == null)
                {
                    darkOrangePen = new RenderPen(System.Drawing.Color.DarkOrange);
                }
                // The pen is kept by the static field for the life of the process, because nothing
                // in this class resets darkOrangePen.
                return RenderPens.darkOrangePen;
            }
        }
        /// <summary>
        /// 暗兰花紫
        /// </summary>
        public static RenderPen DarkOrchid
        {
            // Lazily builds a pen from Color.DarkOrchid and caches it. Every caller after
            // publication shares that single instance.
            get
            {
                if (RenderPens.darkOrchidPen == null)
                {
                    darkOrchidPen = new RenderPen(System.Drawing.Color.DarkOrchid);
                }
                return RenderPens.darkOrchidPen;
            }
        }
        /// <summary>
        /// 暗红色
        /// </summary>
        public static RenderPen DarkRed
        {
            get
            {
                if (RenderPens.darkRedPen == null)
                {
                    // The constructor runs at most once per thread that finds the field null. In
                    // the usual single-threaded first read, that means one allocation in total.
                    darkRedPen = new RenderPen(System.Drawing.Color.DarkRed);
                }
                return RenderPens.darkRedPen;
            }
        }
        /// <summary>
        /// 深鲑红色
        /// </summary>
        public static RenderPen DarkSalmon
        {
            get
            {
                if (RenderPens.darkSalmonPen == null)
                {
                    darkSalmonPen = new RenderPen(System.Drawing.Color.DarkSalmon);
                }
                // Returns the field rather than a local, so once writes have settled, every caller
                // of DarkSalmon gets the same reference.
                return RenderPens.darkSalmonPen;
            }
        }
        /// <summary>
        /// 深海绿
        /// </summary>
        public static RenderPen DarkSeaGreen
        {
            // The first caller pays for construction, and later callers pay one volatile read for
            // the test and another for the return.
            get
            {
                if (RenderPens.darkSeaGreenPen == null)
                {
                    darkSeaGreenPen = new RenderPen(System.Drawing.Color.DarkSeaGreen);
                }
                return RenderPens.darkSeaGreenPen;
            }
        }
        /// <summary>
        /// 暗灰蓝色
        /// </summary>
        public static RenderPen DarkSlateBlue
        {
            get
            {
                if (RenderPens.darkSlateBluePen == null)
                {
                    // The volatile write makes the constructed DarkSlateBlue pen visible to other
                    // threads before they can observe a non-null field.
                    darkSlateBluePen = new RenderPen(System.Drawing.Color.DarkSlateBlue);
                }
                return RenderPens.darkSlateBluePen;
            }
        }
        /// <summary>
        /// 暗灰色
        /// </summary>
        public static RenderPen DarkSlateGray
        {
            // Each call tests darkSlateGrayPen directly. A pen built by any thread is found on the
            // next read, and no new one is made.
            get
            {
                if (RenderPens.darkSlateGrayPen == null)
                {
                    darkSlateGrayPen = new RenderPen(System.Drawing.Color.DarkSlateGray);
                }
                return RenderPens.darkSlateGrayPen;
            }
        }
        /// <summary>
        /// 暗绿宝石
        /// </summary>
        public static RenderPen DarkTurquoise
        {
            get
            {
                if (RenderPens.darkTurquoisePen == null)
                {
                    // The Color passed here decides what every DarkTurquoise caller draws with,
                    // because they all share this one cached pen.
                    darkTurquoisePen = new RenderPen(System.Drawing.Color.DarkTurquoise);
                }
                return RenderPens.darkTurquoisePen;
            }
        }
        /// <summary>
        /// 暗紫色
        /// </summary>
        public static RenderPen DarkViolet
        {
            get
            {
                if (RenderPens.darkVioletPen == null)
                {
                    darkVioletPen = new RenderPen(System.Drawing.Color.DarkViolet);
                }
                // If a second thread's write lands between this thread's write and this read, this
                // call returns the second thread's pen instead of its own.
                return RenderPens.darkVioletPen;
            }
        }
        /// <summary>
        /// 深粉色
        /// </summary>
        public static RenderPen DeepPink
        {
            // Creates a DeepPink pen on the first read and reuses it afterwards. The property
            // never returns null once construction succeeds.
            get
            {
                if (RenderPens.deepPinkPen == null)
                {
                    deepPinkPen = new RenderPen(System.Drawing.Color.DeepPink);
                }
                return RenderPens.deepPinkPen;
            }
        }
        /// <summary>
        /// 深天蓝
        /// </summary>
        public static RenderPen DeepSkyBlue
        {
            get
            {
                if (RenderPens.deepSkyBluePen == null)
                {
                    // An exception thrown while constructing leaves deepSkyBluePen unassigned. The
                    // caller sees the exception, and the next call retries.
                    deepSkyBluePen = new RenderPen(System.Drawing.Color.DeepSkyBlue);
                }
                return RenderPens.deepSkyBluePen;
            }
        }
        /// <summary>
        /// Gray暗灰色
        /// </summary>
        public static RenderPen DimGray
        {
            // Color.DimGray is darker than Color.Gray in System.Drawing, so DimGray, Gray and
            // DarkGray do not run dark to light in the order of their names.
            get
            {
                if (RenderPens.dimGrayPen == null)
                {
                    dimGrayPen = new RenderPen(System.Drawing.Color.DimGray);
                }
                return RenderPens.dimGrayPen;
            }
        }
        /// <summary>
        /// 闪兰色
        /// </summary>
        public static RenderPen DodgerBlue
        {
            get
            {
                if (RenderPens.dodgerBluePen == null)
                {
                    dodgerBluePen = new RenderPen(System.Drawing.Color.DodgerBlue);
                }
                // Once dodgerBluePen is set, this return is reached directly and no further pen is
                // allocated for DodgerBlue.
                return RenderPens.dodgerBluePen;
            }
        }
        /// <summary>
        /// 火砖色
        /// </summary>
        public static RenderPen Firebrick
        {
            get
            {
                // The null test is the only gate on construction. A non-null Firebrick pen is
                // never replaced by later calls that run one after another.
                if (RenderPens.firebrickPen == null)
                {
                    firebrickPen = new RenderPen(System.Drawing.Color.Firebrick);
                }
                return RenderPens.firebrickPen;
            }
        }
        /// <summary>
        /// 花的白色
        /// </summary>
        public static RenderPen FloralWhite
        {
            get
            {
                if (RenderPens.floralWhitePen == null)
                {
                    // Assigns the field without a lock. Concurrent first reads may each allocate a
                    // FloralWhite pen, but only one is left in the field.
                    floralWhitePen = new RenderPen(System.Drawing.Color.FloralWhite);
                }
                return RenderPens.floralWhitePen;
            }
        }
        /// <summary>
        /// Forest森林绿
        /// </summary>
        public static RenderPen ForestGreen
        {
            // Shares one lazily created pen for Color.ForestGreen among all callers of this
            // property.
            get
            {
                if (RenderPens.forestGreenPen == null)
                {
                    forestGreenPen = new RenderPen(System.Drawing.Color.ForestGreen);
                }
                return RenderPens.forestGreenPen;
            }
        }
        /// <summary>
        /// 紫红色
        /// </summary>
        public static RenderPen Fuchsia
        {
            // Color.Fuchsia and Color.Magenta have equal ARGB values, but fuchsiaPen and
            // magentaPen are separate fields, so two distinct pens of the same color can exist.
            get
            {
                if (RenderPens.fuchsiaPen == null)
                {
                    fuchsiaPen = new RenderPen(System.Drawing.Color.Fuchsia);
                }
                return RenderPens.fuchsiaPen;
            }
        }
        /// <summary>
        /// 淡灰色
        /// </summary>
        public static RenderPen Gainsboro
        {
            get
            {
                if (RenderPens.gainsboroPen == null)
                {
                    // Reached only on the first call, or on calls racing with it. Later reads skip
                    // construction because gainsboroPen is no longer null.
                    gainsboroPen = new RenderPen(System.Drawing.Color.Gainsboro);
                }
                return RenderPens.gainsboroPen;
            }
        }
        /// <summary>
        /// 幽灵白
        /// </summary>
        public static RenderPen GhostWhite
        {
            get
            {
                if (RenderPens.ghostWhitePen == null)
                {
                    ghostWhitePen = new RenderPen(System.Drawing.Color.GhostWhite);
                }
                // Reads ghostWhitePen again instead of reusing the value tested above, so the
                // result reflects the field as it stands at return time.
                return RenderPens.ghostWhitePen;
            }
        }
        /// <summary>
        /// Gold金色
        /// </summary>
        public static RenderPen Gold
        {
            // Built on first read from Color.Gold. Gold is a separate color from Goldenrod, and
            // the two properties cache separate pens.
            get
            {
                if (RenderPens.goldPen == null)
                {
                    goldPen = new RenderPen(System.Drawing.Color.Gold);
                }
                return RenderPens.goldPen;
            }
        }
        /// <summary>
        /// Goldenrod金菊黄
        /// </summary>
        public static RenderPen Goldenrod
        {
            get
            {
                if (RenderPens.goldenrodPen == null)
                {
                    // The new pen is assigned straight to the shared field, which makes it the pen
                    // every later Goldenrod caller receives.
                    goldenrodPen = new RenderPen(System.Drawing.Color.Goldenrod);
                }
                return RenderPens.goldenrodPen;
            }
        }
        /// <summary>
        /// 灰色
        /// </summary>
        public static RenderPen Gray
        {
            // Color.Gray is darker than Color.DarkGray in System.Drawing. This property and
            // DarkGray keep independent cached pens.
            get
            {
                if (RenderPens.grayPen == null)
                {
                    grayPen = new RenderPen(System.Drawing.Color.Gray);
                }
                return RenderPens.grayPen;
            }
        }
        /// <summary>
        /// 绿色
        /// </summary>
        public static RenderPen Green
        {
            get
            {
                if (RenderPens.greenPen == null)
                {
                    // Color.Green in System.Drawing is a darker green than Color.Lime, so this pen
                    // is not the full-intensity green returned by the Lime property.
                    greenPen = new RenderPen(System.Drawing.Color.Green);
                }
                return RenderPens.greenPen;
            }
        }
        /// <summary>
        /// GreenYellow绿黄色
        /// </summary>
        public static RenderPen GreenYellow
        {
            // Creates the GreenYellow pen only once the field is found null. A failed construction
            // leaves it null for a later retry.
            get
            {
                if (RenderPens.greenYellowPen == null)
                {
                    greenYellowPen = new RenderPen(System.Drawing.Color.GreenYellow);
                }
                return RenderPens.greenYellowPen;
            }
        }
        /// <summary>
        /// 蜂蜜白
        /// </summary>
        public static RenderPen Honeydew
        {
            get
            {
                if (RenderPens.honeydewPen == null)
                {
                    honeydewPen = new RenderPen(System.Drawing.Color.Honeydew);
                }
                // Returns the cached Honeydew pen. After the first successful read it is the same
                // instance on each sequential call.
                return RenderPens.honeydewPen;
            }
        }
        /// <summary>
        /// 艳粉色
        /// </summary>
        public static RenderPen HotPink
        {
            // Lazily creates and caches a pen from Color.HotPink. Reading this property never
            // creates pens for other colors.
            get
            {
                if (RenderPens.hotPinkPen == null)
                {
                    hotPinkPen = new RenderPen(System.Drawing.Color.HotPink);
                }
                return RenderPens.hotPinkPen;
            }
        }
        /// <summary>
        /// 印度红
        /// </summary>
        public static RenderPen IndianRed
        {
            get
            {
                if (RenderPens.indianRedPen == null)
                {
                    // Allocation happens here only while indianRedPen is null. Racing threads can
                    // each reach this line once before the field is set.
                    indianRedPen = new RenderPen(System.Drawing.Color.IndianRed);
                }
                return RenderPens.indianRedPen;
            }
        }
        /// <summary>
        /// 靛青色
        /// </summary>
        public static RenderPen Indigo
        {
            get
            {
                if (RenderPens.indigoPen == null)
                {
                    indigoPen = new RenderPen(System.Drawing.Color.Indigo);
                }
                // This second volatile read, separate from the test, is what the caller receives
                // for Indigo.
                return RenderPens.indigoPen;
            }
        }
        /// <summary>
        /// 象牙白
        /// </summary>
        public static RenderPen Ivory
        {
            get
            {
                if (RenderPens.ivoryPen == null)
                {
                    // Changing the Color argument here would change the pen that every caller of
                    // Ivory shares, since they all read this one field.
                    ivoryPen = new RenderPen(System.Drawing.Color.Ivory);
                }
                return RenderPens.ivoryPen;
            }
        }
        /// <summary>
        /// 卡叽布
        /// </summary>
        public static RenderPen Khaki
        {
            // The Khaki pen lives as long as the process once created, because the static field
            // keeps the reference and is never cleared here.
            get
            {
                if (RenderPens.khakiPen == null)
                {
                    khakiPen = new RenderPen(System.Drawing.Color.Khaki);
                }
                return RenderPens.khakiPen;
            }
        }
        /// <summary>
        /// 淡紫色（熏衣草）
        /// </summary>
        public static RenderPen Lavender
        {
            get
            {
                if (RenderPens.lavenderPen == null)
                {
                    // If the constructor throws, lavenderPen stays null and Lavender throws again
                    // on its next read only if construction fails again.
                    lavenderPen = new RenderPen(System.Drawing.Color.Lavender);
                }
                return RenderPens.lavenderPen;
            }
        }
        /// <summary>
        /// 淡紫红
        /// </summary>
        public static RenderPen LavenderBlush
        {
            // Tests lavenderBlushPen without a lock. The first successful write turns later tests
            // false, so construction stops.
            get
            {
                if (RenderPens.lavenderBlushPen == null)
                {
                    lavenderBlushPen = new RenderPen(System.Drawing.Color.LavenderBlush);
                }
                return RenderPens.lavenderBlushPen;
            }
        }
        /// <summary>
        /// 草绿色
        /// </summary>
        public static RenderPen LawnGreen
        {
            get
            {
                if (RenderPens.lawnGreenPen == null)
                {
                    lawnGreenPen = new RenderPen(System.Drawing.Color.LawnGreen);
                }
                // Every caller after publication receives this same LawnGreen instance, so the pen
                // is shared rather than owned by any one caller.
                return RenderPens.lawnGreenPen;
            }
        }
        /// <summary>
        /// 柠檬薄纱
        /// </summary>
        public static RenderPen LemonChiffon
        {
            get
            {
                if (RenderPens.lemonChiffonPen == null)
                {
                    // The only write to lemonChiffonPen in this class. It happens inside the null
                    // branch, so an existing pen is never overwritten by calls made one after
                    // another.
                    lemonChiffonPen = new RenderPen(System.Drawing.Color.LemonChiffon);
                }
                return RenderPens.lemonChiffonPen;
            }
        }
        /// <summary>
        /// 亮蓝色
        /// </summary>
        public static RenderPen LightBlue
        {
            // Lazily creates the LightBlue pen from Color.LightBlue and returns the cached one
            // afterwards.
            get
            {
                if (RenderPens.lightBluePen == null)
                {
                    lightBluePen = new RenderPen(System.Drawing.Color.LightBlue);
                }
                return RenderPens.lightBluePen;
            }
        }
        /// <summary>
        /// 亮珊瑚色
        /// </summary>
        public static RenderPen LightCoral
        {
            // A non-null lightCoralPen short-circuits to the return. A cached pen costs one field
            // read for the test and one for the return.
            get
            {
                if (RenderPens.lightCoralPen == null)
                {
                    lightCoralPen = new RenderPen(System.Drawing.Color.LightCoral);
                }
                return RenderPens.lightCoralPen;
            }
        }
        /// <summary>
        /// 亮青色
        /// </summary>
        public static RenderPen LightCyan
        {
            get
            {
                if (RenderPens.lightCyanPen == null)
                {
                    lightCyanPen = new RenderPen(System.Drawing.Color.LightCyan);
                }
                // When two threads race on the first read, this read can return the pen written by
                // the other thread, and both callers then hold the same reference.
                return RenderPens.lightCyanPen;
            }
        }
        /// <summary>
        /// 亮金菊黄
        /// </summary>
        public static RenderPen LightGoldenrodYellow
        {
            get
            {
                if (RenderPens.lightGoldenrodYellowPen == null)
                {
                    // Uses Color.LightGoldenrodYellow, one of the longest known-color names. The
                    // pen is built once and cached in its field.
                    lightGoldenrodYellowPen = new RenderPen(System.Drawing.Color.LightGoldenrodYellow);
                }
                return RenderPens.lightGoldenrodYellowPen;
            }
        }
        /// <summary>
        /// Gray亮灰色
        /// </summary>
        public static RenderPen LightGray
        {
            // LightGray is yet another grey from System.Drawing, distinct from Gray, DarkGray and
            // DimGray, with its own cached pen.
            get
            {
                if (RenderPens.lightGrayPen == null)
                {
                    lightGrayPen = new RenderPen(System.Drawing.Color.LightGray);
                }
                return RenderPens.lightGrayPen;
            }
        }
        /// <summary>
        /// 亮绿色
        /// </summary>
        public static RenderPen LightGreen
        {
            get
            {
                if (RenderPens.lightGreenPen == null)
                {
                    // Executed at most once per thread that races on the first read of LightGreen.
                    // Sequential first reads allocate just once in total.
                    lightGreenPen = new RenderPen(System.Drawing.Color.LightGreen);
                }
                return RenderPens.lightGreenPen;
            }
        }
        /// <summary>
        /// 亮粉色
        /// </summary>
        public static RenderPen LightPink
        {
            // Returns a shared pen built from Color.LightPink. Later reads get the same reference
            // because lightPinkPen is never cleared.
            get
            {
                if (RenderPens.lightPinkPen == null)
                {
                    lightPinkPen = new RenderPen(System.Drawing.Color.LightPink);
                }
                return RenderPens.lightPinkPen;
            }
        }
        /// <summary>
        /// 亮鲑红色
        /// </summary>
        public static RenderPen LightSalmon
        {
            get
            {
                if (RenderPens.lightSalmonPen == null)
                {
                    // Construction failure leaves lightSalmonPen null, so the property can be read
                    // again later and will attempt construction once more.
                    lightSalmonPen = new RenderPen(System.Drawing.Color.LightSalmon);
                }
                return RenderPens.lightSalmonPen;
            }
        }
        /// <summary>
        /// 亮海藻绿色
        /// </summary>
        public static RenderPen LightSeaGreen
        {
            get
            {
                if (RenderPens.lightSeaGreenPen == null)
                {
                    lightSeaGreenPen = new RenderPen(System.Drawing.Color.LightSeaGreen);
                }
                // Rereads lightSeaGreenPen at return time. Without racing writers, this is the pen
                // assigned just above or found on entry.
                return RenderPens.lightSeaGreenPen;
            }
        }
        /// <summary>
        /// 亮天蓝
        /// </summary>
        public static RenderPen LightSkyBlue
        {
            get
            {
                // The gate that keeps LightSkyBlue allocation to the first read. Once the field is
                // set, this test fails and construction is skipped.
                if (RenderPens.lightSkyBluePen == null)
                {
                    lightSkyBluePen = new RenderPen(System.Drawing.Color.LightSkyBlue);
                }
                return RenderPens.lightSkyBluePen;
            }
        }
        /// <summary>
        /// 亮蓝灰色
        /// </summary>
        public static RenderPen LightSlateGray
        {
            // LightSlateGray and SlateGray map to different known colors and cache pens in
            // separate fields.
            get
            {
                if (RenderPens.lightSlateGrayPen == null)
                {
                    lightSlateGrayPen = new RenderPen(System.Drawing.Color.LightSlateGray);
                }
                return RenderPens.lightSlateGrayPen;
            }
        }
        /// <summary>
        /// 亮钢兰色
        /// </summary>
        public static RenderPen LightSteelBlue
        {
            get
            {
                if (RenderPens.lightSteelBluePen == null)
                {
                    // Published through a volatile write, so other threads see the constructed
                    // LightSteelBlue pen whenever they see a non-null field.
                    lightSteelBluePen = new RenderPen(System.Drawing.Color.LightSteelBlue);
                }
                return RenderPens.lightSteelBluePen;
            }
        }
        /// <summary>
        /// 亮黄色
        /// </summary>
        public static RenderPen LightYellow
        {
            get
            {
                if (RenderPens.lightYellowPen == null)
                {
                    lightYellowPen = new RenderPen(System.Drawing.Color.LightYellow);
                }
                // Returns the cached LightYellow pen. Callers share this instance rather than
                // receiving a copy.
                return RenderPens.lightYellowPen;
            }
        }
        /// <summary>
        /// 酸橙色
        /// </summary>
        public static RenderPen Lime
        {
            // Color.Lime is the full-intensity green in System.Drawing, brighter than Color.Green,
            // and this pen is cached separately from greenPen.
            get
            {
                if (RenderPens.limePen == null)
                {
                    limePen = new RenderPen(System.Drawing.Color.Lime);
                }
                return RenderPens.limePen;
            }
        }
        /// <summary>
        /// 橙绿色
        /// </summary>
        public static RenderPen LimeGreen
        {
            get
            {
                if (RenderPens.limeGreenPen == null)
                {
                    // Only reached while limeGreenPen is null. Once it is assigned, every later
                    // sequential read skips this allocation.
                    limeGreenPen = new RenderPen(System.Drawing.Color.LimeGreen);
                }
                return RenderPens.limeGreenPen;
            }
        }
        /// <summary>
        /// 亚麻布
        /// </summary>
        public static RenderPen Linen
        {
            get
            {
                if (RenderPens.linenPen == null)
                {
                    linenPen = new RenderPen(System.Drawing.Color.Linen);
                }
                // The Linen pen remains reachable through this static field for the process
                // lifetime.
                return RenderPens.linenPen;
            }
        }
        /// <summary>
        /// 洋红色
        /// </summary>
        public static RenderPen Magenta
        {
            // Color.Magenta equals Color.Fuchsia in ARGB value, but this property caches its own
            // pen, separate from fuchsiaPen.
            get
            {
                if (RenderPens.magentaPen == null)
                {
                    magentaPen = new RenderPen(System.Drawing.Color.Magenta);
                }
                return RenderPens.magentaPen;
            }
        }
        /// <summary>
        /// 褐紫红色
        /// </summary>
        public static RenderPen Maroon
        {
            get
            {
                if (RenderPens.maroonPen == null)
                {
                    // The single assignment to maroonPen happens only after the null test, which
                    // prevents sequential reads from replacing a pen already built.
                    maroonPen = new RenderPen(System.Drawing.Color.Maroon);
                }
                return RenderPens.maroonPen;
            }
        }
        /// <summary>
        /// 中碧绿色
        /// </summary>
        public static RenderPen MediumAquamarine
        {
            // Uses the local-copy do-while shape even though its neighbours use
            // check-assign-return; callers get the same lazy caching either way.
            get
            {
                // The snapshot taken here is what this call returns, whether it was already set or
                // is filled in by the branch below.
                RenderPen renderPen = RenderPens.mediumAquamarinePen;
                if (renderPen == null)
                {
                    do
                    {
                        // If this throws, mediumAquamarinePen is not written and the exception
                        // escapes the loop, leaving the field null for a later retry.
                        renderPen = new RenderPen(System.Drawing.Color.MediumAquamarine);
                        RenderPens.mediumAquamarinePen = renderPen;
                    } while (RenderPens.mediumAquamarinePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 中蓝色
        /// </summary>
        public static RenderPen MediumBlue
        {
            // Lazily builds and caches a pen from Color.MediumBlue. Later reads return the stored
            // pen without allocating.
            get
            {
                if (RenderPens.mediumBluePen == null)
                {
                    mediumBluePen = new RenderPen(System.Drawing.Color.MediumBlue);
                }
                return RenderPens.mediumBluePen;
            }
        }
        /// <summary>
        /// 中兰花紫
        /// </summary>
        public static RenderPen MediumOrchid
        {
            get
            {
                if (RenderPens.mediumOrchidPen == null)
                {
                    mediumOrchidPen = new RenderPen(System.Drawing.Color.MediumOrchid);
                }
                // Reads mediumOrchidPen again for the return, so a concurrent writer's pen can be
                // returned instead of the one built by this call.
                return RenderPens.mediumOrchidPen;
            }
        }
        /// <summary>
        /// 中紫色
        /// </summary>
        public static RenderPen MediumPurple
        {
            get
            {
                if (RenderPens.mediumPurplePen == null)
                {
                    // Runs only on a null field. With no racing, the MediumPurple pen is
                    // constructed exactly once.
                    mediumPurplePen = new RenderPen(System.Drawing.Color.MediumPurple);
                }
                return RenderPens.mediumPurplePen;
            }
        }
        /// <summary>
        /// 中海藻绿色
        /// </summary>
        public static RenderPen MediumSeaGreen
        {
            // The test and the return are two separate volatile reads of mediumSeaGreenPen, with
            // no local snapshot between them.
            get
            {
                if (RenderPens.mediumSeaGreenPen == null)
                {
                    mediumSeaGreenPen = new RenderPen(System.Drawing.Color.MediumSeaGreen);
                }
                return RenderPens.mediumSeaGreenPen;
            }
        }
        /// <summary>
        /// 中岩蓝色
        /// </summary>
        public static RenderPen MediumSlateBlue
        {
            get
            {
                if (RenderPens.mediumSlateBluePen == null)
                {
                    // Writes the new pen directly to the shared field. Any later caller that finds
                    // it non-null reuses this pen.
                    mediumSlateBluePen = new RenderPen(System.Drawing.Color.MediumSlateBlue);
                }
                return RenderPens.mediumSlateBluePen;
            }
        }
        /// <summary>
        /// 中春天绿色
        /// </summary>
        public static RenderPen MediumSpringGreen
        {
            get
            {
                if (RenderPens.mediumSpringGreenPen == null)
                {
                    mediumSpringGreenPen = new RenderPen(System.Drawing.Color.MediumSpringGreen);
                }
                // After the first successful read, MediumSpringGreen returns the same pen on each
                // sequential call.
                return RenderPens.mediumSpringGreenPen;
            }
        }
        /// <summary>
        /// 中绿宝石
        /// </summary>
        public static RenderPen MediumTurquoise
        {
            // A constructor exception propagates from this getter and leaves mediumTurquoisePen
            // null, so the next call retries.
            get
            {
                if (RenderPens.mediumTurquoisePen == null)
                {
                    mediumTurquoisePen = new RenderPen(System.Drawing.Color.MediumTurquoise);
                }
                return RenderPens.mediumTurquoisePen;
            }
        }
        /// <summary>
        /// 中紫罗兰色
        /// </summary>
        public static RenderPen MediumVioletRed
        {
            get
            {
                if (RenderPens.mediumVioletRedPen == null)
                {
                    // The pen built here is the one shared by every later caller of
                    // MediumVioletRed, since they all read this field.
                    mediumVioletRedPen = new RenderPen(System.Drawing.Color.MediumVioletRed);
                }
                return RenderPens.mediumVioletRedPen;
            }
        }
        /// <summary>
        /// 午夜蓝
        /// </summary>
        public static RenderPen MidnightBlue
        {
            get
            {
                if (RenderPens.midnightBluePen == null)
                {
                    midnightBluePen = new RenderPen(System.Drawing.Color.MidnightBlue);
                }
                // Returns the cached MidnightBlue pen. Nothing in this class resets the field, so
                // this reference stays fixed after publication.
                return RenderPens.midnightBluePen;
            }
        }
        /// <summary>
        /// 薄荷奶油
        /// </summary>
        public static RenderPen MintCream
        {
            get
            {
                // Fails once a pen exists. Afterwards MintCream performs no allocation and simply
                // returns the stored pen.
                if (RenderPens.mintCreamPen == null)
                {
                    mintCreamPen = new RenderPen(System.Drawing.Color.MintCream);
                }
                return RenderPens.mintCreamPen;
            }
        }
        /// <summary>
        /// 浅玫瑰色
        /// </summary>
        public static RenderPen MistyRose
        {
            get
            {
                if (RenderPens.mistyRosePen == null)
                {
                    // Sets mistyRosePen without a lock. Racing callers can each allocate, and the
                    // last write is the one kept.
                    mistyRosePen = new RenderPen(System.Drawing.Color.MistyRose);
                }
                return RenderPens.mistyRosePen;
            }
        }
        /// <summary>
        /// 鹿皮色（мокасин）
        /// </summary>
        public static RenderPen Moccasin
        {
            // Lazily creates the Moccasin pen from Color.Moccasin and caches it for all later
            // callers.
            get
            {
                if (RenderPens.moccasinPen == null)
                {
                    moccasinPen = new RenderPen(System.Drawing.Color.Moccasin);
                }
                return RenderPens.moccasinPen;
            }
        }
        /// <summary>
        /// 纳瓦霍白
        /// </summary>
        public static RenderPen NavajoWhite
        {
            get
            {
                if (RenderPens.navajoWhitePen == null)
                {
                    navajoWhitePen = new RenderPen(System.Drawing.Color.NavajoWhite);
                }
                // Reads navajoWhitePen at return time, so it returns the stored pen whether this
                // call or an earlier one created it.
                return RenderPens.navajoWhitePen;
            }
        }
        /// <summary>
        /// 海军蓝
        /// </summary>
        public static RenderPen Navy
        {
            // Color.Navy is a separate known color from Color.DarkBlue and MidnightBlue, each with
            // its own cached pen.
            get
            {
                if (RenderPens.navyPen == null)
                {
                    navyPen = new RenderPen(System.Drawing.Color.Navy);
                }
                return RenderPens.navyPen;
            }
        }
        /// <summary>
        /// 旧式蕾丝布
        /// </summary>
        public static RenderPen OldLace
        {
            get
            {
                if (RenderPens.oldLacePen == null)
                {
                    // The only place oldLacePen is written. It runs only after a null test, so
                    // sequential callers never replace an existing pen.
                    oldLacePen = new RenderPen(System.Drawing.Color.OldLace);
                }
                return RenderPens.oldLacePen;
            }
        }
        /// <summary>
        /// 橄榄色
        /// </summary>
        public static RenderPen Olive
        {
            // Olive and OliveDrab are distinct known colors. Each property keeps its own lazily
            // created pen.
            get
            {
                if (RenderPens.olivePen == null)
                {
                    olivePen = new RenderPen(System.Drawing.Color.Olive);
                }
                return RenderPens.olivePen;
            }
        }
        /// <summary>
        /// 橄榄褐色
        /// </summary>
        public static RenderPen OliveDrab
        {
            get
            {
                if (RenderPens.oliveDrabPen == null)
                {
                    // If this constructor throws, oliveDrabPen stays null and OliveDrab raises the
                    // exception to its caller, with a retry on the next read.
                    oliveDrabPen = new RenderPen(System.Drawing.Color.OliveDrab);
                }
                return RenderPens.oliveDrabPen;
            }
        }
        /// <summary>
        /// 橙色
        /// </summary>
        public static RenderPen Orange
        {
            get
            {
                if (RenderPens.orangePen == null)
                {
                    orangePen = new RenderPen(System.Drawing.Color.Orange);
                }
                // Returns the shared Orange pen. Repeated reads yield the same reference once the
                // field is set.
                return RenderPens.orangePen;
            }
        }
        /// <summary>
        /// 橙红色
        /// </summary>
        public static RenderPen OrangeRed
        {
            get
            {
                if (RenderPens.orangeRedPen == null)
                {
                    // Allocates only while orangeRedPen is null. Any later call finds the stored
                    // pen and skips this line.
                    orangeRedPen = new RenderPen(System.Drawing.Color.OrangeRed);
                }
                return RenderPens.orangeRedPen;
            }
        }
        /// <summary>
        /// 兰花紫
        /// </summary>
        public static RenderPen Orchid
        {
            // Lazily builds a pen from Color.Orchid. DarkOrchid and MediumOrchid cache separate
            // pens of their own.
            get
            {
                if (RenderPens.orchidPen == null)
                {
                    orchidPen = new RenderPen(System.Drawing.Color.Orchid);
                }
                return RenderPens.orchidPen;
            }
        }
        /// <summary>
        /// 灰金菊黄
        /// </summary>
        public static RenderPen PaleGoldenrod
        {
            get
            {
                if (RenderPens.paleGoldenrodPen == null)
                {
                    paleGoldenrodPen = new RenderPen(System.Drawing.Color.PaleGoldenrod);
                }
                // The return rereads paleGoldenrodPen instead of using the value tested above, so
                // it reflects any concurrent write.
                return RenderPens.paleGoldenrodPen;
            }
        }
        /// <summary>
        /// 灰绿色
        /// </summary>
        public static RenderPen PaleGreen
        {
            // Creates the PaleGreen pen on first access. Reading this property does not touch any
            // other color's field.
            get
            {
                if (RenderPens.paleGreenPen == null)
                {
                    paleGreenPen = new RenderPen(System.Drawing.Color.PaleGreen);
                }
                return RenderPens.paleGreenPen;
            }
        }
        /// <summary>
        /// 灰绿宝石
        /// </summary>
        public static RenderPen PaleTurquoise
        {
            get
            {
                if (RenderPens.paleTurquoisePen == null)
                {
                    // The volatile write here publishes a fully constructed PaleTurquoise pen to
                    // other threads that read the field afterwards.
                    paleTurquoisePen = new RenderPen(System.Drawing.Color.PaleTurquoise);
                }
                return RenderPens.paleTurquoisePen;
            }
        }
        /// <summary>
        /// 苍紫罗兰色
        /// </summary>
        public static RenderPen PaleVioletRed
        {
            // Without a lock, first reads of PaleVioletRed racing on several threads may each
            // allocate, and only one pen stays cached.
            get
            {
                if (RenderPens.paleVioletRedPen == null)
                {
                    paleVioletRedPen = new RenderPen(System.Drawing.Color.PaleVioletRed);
                }
                return RenderPens.paleVioletRedPen;
            }
        }
        /// <summary>
        /// 番木瓜
        /// </summary>
        public static RenderPen PapayaWhip
        {
            get
            {
                if (RenderPens.papayaWhipPen == null)
                {
                    papayaWhipPen = new RenderPen(System.Drawing.Color.PapayaWhip);
                }
                // Returns the one cached PapayaWhip pen that callers share after publication.
                return RenderPens.papayaWhipPen;
            }
        }
        /// <summary>
        /// 桃色
        /// </summary>
        public static RenderPen PeachPuff
        {
            get
            {
                // Entered only while peachPuffPen is null. A successful first read makes this test
                // fail for every later sequential call.
                if (RenderPens.peachPuffPen == null)
                {
                    peachPuffPen = new RenderPen(System.Drawing.Color.PeachPuff);
                }
                return RenderPens.peachPuffPen;
            }
        }
        /// <summary>
        /// 秘鲁色
        /// </summary>
        public static RenderPen Peru
        {
            get
            {
                if (RenderPens.peruPen == null)
                {
                    // Changing the Color here changes the pen that every Peru caller draws with,
                    // because the instance is shared.
                    peruPen = new RenderPen(System.Drawing.Color.Peru);
                }
                return RenderPens.peruPen;
            }
        }
        /// <summary>
        /// 粉红
        /// </summary>
        public static RenderPen Pink
        {
            // Lazily creates and caches a pen for Color.Pink. LightPink, HotPink and DeepPink each
            // cache separate pens.
            get
            {
                if (RenderPens.pinkPen == null)
                {
                    pinkPen = new RenderPen(System.Drawing.Color.Pink);
                }
                return RenderPens.pinkPen;
            }
        }
        /// <summary>
        /// 洋李色 (李子色)
        /// </summary>
        public static RenderPen Plum
        {
            get
            {
                if (RenderPens.plumPen == null)
                {
                    // A throwing constructor leaves plumPen null, and Plum will attempt
                    // construction again on its next read.
                    plumPen = new RenderPen(System.Drawing.Color.Plum);
                }
                return RenderPens.plumPen;
            }
        }
        /// <summary>
        /// 粉蓝色
        /// </summary>
        public static RenderPen PowderBlue
        {
            get
            {
                if (RenderPens.powderBluePen == null)
                {
                    powderBluePen = new RenderPen(System.Drawing.Color.PowderBlue);
                }
                // Returns powderBluePen as read now, which is the stored pen once the first read
                // has finished.
                return RenderPens.powderBluePen;
            }
        }
        /// <summary>
        /// 紫色
        /// </summary>
        public static RenderPen Purple
        {
            // Built on first read from Color.Purple and reused afterwards. MediumPurple keeps a
            // separate pen.
            get
            {
                if (RenderPens.purplePen == null)
                {
                    purplePen = new RenderPen(System.Drawing.Color.Purple);
                }
                return RenderPens.purplePen;
            }
        }
        /// <summary>
        /// 红色
        /// </summary>
        public static RenderPen Red
        {
            get
            {
                if (RenderPens.redPen == null)
                {
                    // The only assignment to redPen. Because it sits behind the null test, calls
                    // made one after another never replace a Red pen already built.
                    redPen = new RenderPen(System.Drawing.Color.Red);
                }
                return RenderPens.redPen;
            }
        }
        /// <summary>
        /// 玫瑰棕色
        /// </summary>
        public static RenderPen RosyBrown
        {
            get
            {
                if (RenderPens.rosyBrownPen == null)
                {
                    rosyBrownPen = new RenderPen(System.Drawing.Color.RosyBrown);
                }
                // Rereads rosyBrownPen for the return, so concurrent first reads can end up
                // returning the same pen even if each built one.
                return RenderPens.rosyBrownPen;
            }
        }
        /// <summary>
        /// 皇家蓝
        /// </summary>
        public static RenderPen RoyalBlue
        {
            get
            {
                if (RenderPens.royalBluePen == null)
                {
                    // Allocates a RoyalBlue pen only when the field is still null. Afterwards the
                    // getter performs no allocation.
                    royalBluePen = new RenderPen(System.Drawing.Color.RoyalBlue);
                }
                return RenderPens.royalBluePen;
            }
        }
        /// <summary>
        /// 马鞍棕色
        /// </summary>
        public static RenderPen SaddleBrown
        {
            // SaddleBrown and Brown are different known colors with separate cached pens.
            get
            {
                if (RenderPens.saddleBrownPen == null)
                {
                    saddleBrownPen = new RenderPen(System.Drawing.Color.SaddleBrown);
                }
                return RenderPens.saddleBrownPen;
            }
        }
        /// <summary>
        /// 鲑红色
        /// </summary>
        public static RenderPen Salmon
        {
            get
            {
                if (RenderPens.salmonPen == null)
                {
                    salmonPen = new RenderPen(System.Drawing.Color.Salmon);
                }
                // Returns the shared Salmon pen. LightSalmon and DarkSalmon keep their own
                // instances.
                return RenderPens.salmonPen;
            }
        }
        /// <summary>
        /// 沙棕色
        /// </summary>
        public static RenderPen SandyBrown
        {
            get
            {
                if (RenderPens.sandyBrownPen == null)
                {
                    // If the constructor throws, sandyBrownPen is not assigned and the next call
                    // repeats the attempt.
                    sandyBrownPen = new RenderPen(System.Drawing.Color.SandyBrown);
                }
                return RenderPens.sandyBrownPen;
            }
        }
        /// <summary>
        /// 海绿色
        /// </summary>
        public static RenderPen SeaGreen
        {
            get
            {
                // Fails after the first successful SeaGreen construction, so later calls go
                // straight to the return.
                if (RenderPens.seaGreenPen == null)
                {
                    seaGreenPen = new RenderPen(System.Drawing.Color.SeaGreen);
                }
                return RenderPens.seaGreenPen;
            }
        }
        /// <summary>
        /// 海贝壳
        /// </summary>
        public static RenderPen SeaShell
        {
            // Lazily creates a pen from Color.SeaShell and caches it for the life of the process.
            get
            {
                if (RenderPens.seaShellPen == null)
                {
                    seaShellPen = new RenderPen(System.Drawing.Color.SeaShell);
                }
                return RenderPens.seaShellPen;
            }
        }
        /// <summary>
        /// 黄土赭色
        /// </summary>
        public static RenderPen Sienna
        {
            get
            {
                if (RenderPens.siennaPen == null)
                {
                    // The pen is written to the shared field, so callers after publication all
                    // receive this Sienna instance.
                    siennaPen = new RenderPen(System.Drawing.Color.Sienna);
                }
                return RenderPens.siennaPen;
            }
        }
        /// <summary>
        /// 银灰色
        /// </summary>
        public static RenderPen Silver
        {
            get
            {
                if (RenderPens.silverPen == null)
                {
                    silverPen = new RenderPen(System.Drawing.Color.Silver);
                }
                // Returns the cached Silver pen. Silver is a separate known color from the greys
                // named Gray and DarkGray.
                return RenderPens.silverPen;
            }
        }
        /// <summary>
        /// 天蓝色
        /// </summary>
        public static RenderPen SkyBlue
        {
            get
            {
                if (RenderPens.skyBluePen == null)
                {
                    // Runs only while skyBluePen is null. With racing first reads, each racing
                    // thread may reach this line once.
                    skyBluePen = new RenderPen(System.Drawing.Color.SkyBlue);
                }
                return RenderPens.skyBluePen;
            }
        }
        /// <summary>
        /// 岩蓝色
        /// </summary>
        public static RenderPen SlateBlue
        {
            get
            {
                if (RenderPens.slateBluePen == null)
                {
                    slateBluePen = new RenderPen(System.Drawing.Color.SlateBlue);
                }
                // Rereads slateBluePen at return, so the caller gets whichever SlateBlue pen the
                // field holds at that moment.
                return RenderPens.slateBluePen;
            }
        }
        /// <summary>
        /// 岩灰色
        /// </summary>
        public static RenderPen SlateGray
        {
            // Lazily builds the SlateGray pen and caches it separately from LightSlateGray and
            // DarkSlateGray.
            get
            {
                if (RenderPens.slateGrayPen == null)
                {
                    slateGrayPen = new RenderPen(System.Drawing.Color.SlateGray);
                }
                return RenderPens.slateGrayPen;
            }
        }
        /// <summary>
        /// 雪白色
        /// </summary>
        public static RenderPen Snow
        {
            get
            {
                if (RenderPens.snowPen == null)
                {
                    // A constructor exception leaves snowPen null and propagates, so a later read
                    // of Snow tries again.
                    snowPen = new RenderPen(System.Drawing.Color.Snow);
                }
                return RenderPens.snowPen;
            }
        }
        /// <summary>
        /// 春天绿色
        /// </summary>
        public static RenderPen SpringGreen
        {
            // Creates the SpringGreen pen once, and every later sequential read returns that same
            // instance.
            get
            {
                if (RenderPens.springGreenPen == null)
                {
                    springGreenPen = new RenderPen(System.Drawing.Color.SpringGreen);
                }
                return RenderPens.springGreenPen;
            }
        }
        /// <summary>
        /// 钢青色
        /// </summary>
        public static RenderPen SteelBlue
        {
            // SteelBlue and LightSteelBlue map to different known colors and cache independent
            // pens.
            get
            {
                if (RenderPens.steelBluePen == null)
                {
                    steelBluePen = new RenderPen(System.Drawing.Color.SteelBlue);
                }
                return RenderPens.steelBluePen;
            }
        }
        /// <summary>
        /// 茶色
        /// </summary>
        public static RenderPen Tan
        {
            get
            {
                if (RenderPens.tanPen == null)
                {
                    tanPen = new RenderPen(System.Drawing.Color.Tan);
                }
                // Returns the shared Tan pen, read afresh from the volatile field.
                return RenderPens.tanPen;
            }
        }
        /// <summary>
        /// 水鸭色
        /// </summary>
        public static RenderPen Teal
        {
            get
            {
                if (RenderPens.tealPen == null)
                {
                    // Allocation for Teal happens only behind the null test above. An existing pen
                    // is never overwritten by calls made in sequence.
                    tealPen = new RenderPen(System.Drawing.Color.Teal);
                }
                return RenderPens.tealPen;
            }
        }
        /// <summary>
        /// 蓟色
        /// </summary>
        public static RenderPen Thistle
        {
            get
            {
                if (RenderPens.thistlePen == null)
                {
                    thistlePen = new RenderPen(System.Drawing.Color.Thistle);
                }
                // Returns thistlePen as it stands now. After publication that is the single pen
                // every Thistle caller shares.
                return RenderPens.thistlePen;
            }
        }
        /// <summary>
        /// 番茄色
        /// </summary>
        public static RenderPen Tomato
        {
            // Lazily creates and caches a pen from Color.Tomato on first read.
            get
            {
                if (RenderPens.tomatoPen == null)
                {
                    tomatoPen = new RenderPen(System.Drawing.Color.Tomato);
                }
                return RenderPens.tomatoPen;
            }
        }
        /// <summary>
        /// 透明
        /// </summary>
        public static RenderPen Transparent
        {
            // Builds the pen from Color.Transparent, whose alpha is zero, and caches it like the
            // opaque colors.
            get
            {
                if (RenderPens.transparentPen == null)
                {
                    // Assigned only while transparentPen is null. A failed construction leaves it
                    // null for a later retry.
                    transparentPen = new RenderPen(System.Drawing.Color.Transparent);
                }
                return RenderPens.transparentPen;
            }
        }
        /// <summary>
        /// 绿宝石
        /// </summary>
        public static RenderPen Turquoise
        {
            get
            {
                if (RenderPens.turquoisePen == null)
                {
                    turquoisePen = new RenderPen(System.Drawing.Color.Turquoise);
                }
                // Rereads turquoisePen, so a concurrent writer's pen may be returned instead of
                // the one this call built.
                return RenderPens.turquoisePen;
            }
        }
        /// <summary>
        /// 紫罗兰色
        /// </summary>
        public static RenderPen Violet
        {
            // Back to the local-copy do-while shape. It returns the snapshot or the newly built
            // pen, never a second read of violetPen.
            get
            {
                RenderPen renderPen = RenderPens.violetPen;
                if (renderPen == null)
                {
                    do
                    {
                        // If this throws, violetPen is not written and the exception leaves the
                        // loop, so the next read of Violet tries again.
                        renderPen = new RenderPen(System.Drawing.Color.Violet);
                        RenderPens.violetPen = renderPen;
                    } while (RenderPens.violetPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 小麦色
        /// </summary>
        public static RenderPen Wheat
        {
            get
            {
                // The snapshot is the only read of wheatPen that decides the result. A later write
                // by another thread does not change what this call returns.
                RenderPen renderPen = RenderPens.wheatPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Wheat);
                        RenderPens.wheatPen = renderPen;
                    } while (RenderPens.wheatPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 白色
        /// </summary>
        public static RenderPen White
        {
            // Lazily creates the White pen. Once built, the static field keeps it for the process
            // lifetime, because nothing here clears whitePen.
            get
            {
                RenderPen renderPen = RenderPens.whitePen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.White);
                        // Publishes the pen through the volatile field, so another thread that
                        // sees whitePen non-null sees a fully constructed object.
                        RenderPens.whitePen = renderPen;
                    } while (RenderPens.whitePen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 白烟
        /// </summary>
        public static RenderPen WhiteSmoke
        {
            get
            {
                RenderPen renderPen = RenderPens.whiteSmokePen;
                if (renderPen == null)
                {
                    // The condition re-reads whiteSmokePen after this thread's own non-null write,
                    // so the body runs once.
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.WhiteSmoke);
                        RenderPens.whiteSmokePen = renderPen;
                    } while (RenderPens.whiteSmokePen == null);
                }
                // Returns the local. Two racing callers may each get their own WhiteSmoke pen
                // while the field keeps one of them.
                return renderPen;
            }
        }
        /// <summary>
        /// 黄色
        /// </summary>
        public static RenderPen Yellow
        {
            get
            {
                // One volatile read gives the snapshot for both the null test and the return. A
                // cached pen costs just this read.
                RenderPen renderPen = RenderPens.yellowPen;
                if (renderPen == null)
                {
                    do
                    {
                        renderPen = new RenderPen(System.Drawing.Color.Yellow);
                        // The last color's shape matches the first one's: the write publishes the
                        // pen, and the loop check reads it back once.
                        RenderPens.yellowPen = renderPen;
                    } while (RenderPens.yellowPen == null);
                }
                return renderPen;
            }
        }
        /// <summary>
        /// 黄绿色
        /// </summary>
        public static RenderPen YellowGreen
        {
            get
            {
                // Snapshot of yellowGreenPen used for both the null test and the return, so a
                // concurrent write cannot split them.
                RenderPen renderPen = RenderPens.yellowGreenPen;
                if (renderPen == null)
                {
                    do
                    {
                        // Construction runs only when the snapshot was null. Sequential first
                        // reads therefore allocate one YellowGreen pen in total.
                        renderPen = new RenderPen(System.Drawing.Color.YellowGreen);
                        RenderPens.yellowGreenPen = renderPen;
                    } while (RenderPens.yellowGreenPen == null);
                }
                // Returns the pen from the snapshot or the one built in the loop, whichever
                // applies to this call.
                return renderPen;
            }
        }

    }
}
