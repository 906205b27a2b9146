/*
 * Draws a profiler statistics overlay: a frame-rate line, a table of the profiler's watchers and
 * custom counters, and an optional side panel of grouped UnitWatchers. Draw holds the profiler
 * lock while OnDrawStatistics runs, so the watcher and counter collections are read under that
 * lock. The overlay is rendered into a cached DrawingLayout. It is rebuilt at most about once per
 * second, or sooner when the layout reports a modification. Between rebuilds, the cached layout is
 * simply drawn again at the origin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Tools;
using Utils.Common;
using Utils.Common.Logging;

// ReSharper disable once CheckNamespace
namespace BRARIVIA.Rendering.Testing
{
    /// <summary>
    /// Отрисовывает статистику профилировщика поверх RenderControl.
    /// </summary>
    public sealed class RenderControlWatcher
    {
        #region Private Fields

        private readonly Profiler _renderProfiler;
        /// <summary>
        /// Each frame adds 1 with a one-second window, so GetSum reads as frames per second.
        /// </summary>
        private readonly Utils.Common.Network.MovingAverage _averageFps = new Utils.Common.Network.MovingAverage(TimeSpan.FromSeconds(1));
        private readonly IntervalTimer _fpsTimer = new IntervalTimer(500, true);
        /// <summary>
        /// Grouped watchers for the side panel, keyed by group name and then by watcher name. The
        /// same instance is handed out by PublicUnitWatchers, so callers fill it directly.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, UnitWatcher>> _customWatchers = new Dictionary<string, Dictionary<string, UnitWatcher>>();
        /// <summary>
        /// Stopwatch timestamp of the last layout rebuild; zero until the first rebuild happens.
        /// </summary>
        private long _lastTimer;
        private readonly RenderFont _font;

        private bool _showCounters = true;
        /// <summary>
        /// Cached overlay image that is reused between rebuilds.
        /// </summary>
        private readonly DrawingLayout _layout = new DrawingLayout {Name = "Global Profiler Layout" };

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Creates RenderControlWatcher.
        /// </summary>
        /// <param name="profiler">The attached profiler.</param>
        internal RenderControlWatcher(Profiler profiler)
        {
            _renderProfiler = profiler;
            _font = new RenderFont("Consolas", 9, FontStyle.Regular, GraphicsUnit.Point, 1, false);
        }

        #endregion

        /// <summary>
        /// Returns the live dictionary rather than a copy, so additions are visible on the next
        /// rebuild and are reset by ResetAllWatchers.
        /// </summary>
        public Dictionary<string, Dictionary<string, UnitWatcher>> PublicUnitWatchers => _customWatchers;

        #region Internal Methods

        internal void OnRenderReset(RenderContext context)
        {
            // The context argument is not used; a render reset only clears the accumulated
            // timings.
            ResetAllWatchers();
        }

        internal void Draw(RenderContext context, System.Windows.Size actualSize, bool isGlobal)
        {
            try
            {
                // Unlock sits in the finally block, so the lock is released even when drawing
                // throws. Exceptions are logged and not rethrown.
                this._renderProfiler.Lock();
                this.OnDrawStatistics(context, actualSize, isGlobal);
            }
            catch (Exception ex)
            {
                Utils.Common.Logging.LoggerHelper.LogError(nameof(RenderControlWatcher), nameof(this.Draw), ex);
            }
            finally
            {
                this._renderProfiler.Unlock();
            }
        }

        /// <summary>
        /// Метод, рисующий статистику.
        /// </summary>
        /// <param name="context">Контекст, в котором рисуется статистика.</param>
        /// <param name="actualSize">Размер контрола, в котором производится отрисовка.</param>
        /// <param name="isGlobal">Нужно ли рисовать статистику.</param>
        private void OnDrawStatistics(RenderContext context, System.Windows.Size actualSize, bool isGlobal)
        {
            context.ResetClip();
            context.Flush();
            context.SetSmoothingMode(RenderSmoothingModes.None);
            context.SetTextRenderingHint(RenderTextRenderingHint.Aliased);

            // Counted before the cache check, so reused frames still contribute to the FPS figure.
            _averageFps.Update(1);

            var time = System.Diagnostics.Stopwatch.GetTimestamp();
            // Elapsed ticks divided by ticks per millisecond gives milliseconds. For example, with
            // a Frequency of 10,000,000 the divisor is 10,000, and 5,000,000 elapsed ticks give
            // 500 ms, which is under 1000, so the cached layout is redrawn.
            if (_lastTimer != 0 && !_layout.Modified && (time - _lastTimer) / (System.Diagnostics.Stopwatch.Frequency / 1000) < 1000)
            {
                context.DrawLayout(_layout, new Point(0, 0));
                return;
            }

            // The timestamp is set before the isGlobal check, so a non-global call still delays
            // the next rebuild by a second.
            _lastTimer = time;

            if (context == null || !isGlobal) return;

            // Two font sizes per row. A 9 pt font gives 18 before scaling.
            int fSize = (int) (_font.Size * 2);
            // actualSize acts as a multiplier here, not as a size in pixels. A width of 1.5 turns
            // nameW 350 into 525.
            ScaleH(ref fSize);

            int colCountW = 100;
            ScaleW(ref colCountW);

            int rowH = 10;
            ScaleH(ref rowH);

            int y = rowH;
            int nameX = 10;
            int nameW = 350;
            ScaleW(ref nameW);
            int colW = 70;
            ScaleW(ref colW);
            int timeW = 50;
            ScaleW(ref timeW);
            int fpsOffset = 0;
            ScaleW(ref fpsOffset);

            // Columns are laid out left to right: name, calls, time (timeW later), load (colW
            // later), then x and x1 for the side panel.
            int callsX = nameX + nameW - colCountW;
            int timeX = callsX + timeW;
            int loadX = timeX + colW;
            int x = loadX + colW;
            int x1 = x + colW;
            int right = loadX + timeW + rowH;
            // Covers the top margin, the FPS row, a header plus one row per watcher, one row per
            // counter, and a bottom margin. With 3 watchers and 2 counters at fSize 18 and rowH
            // 10, this is 10+18+72+36+10 = 146.
            int bottom = rowH + fSize + fSize * (this._renderProfiler.Watchers.Count + 1) + fSize * this._renderProfiler.CustomCounters.Count + rowH;
            
            // The outer context is kept because context is replaced by the layout's drawing
            // context; the finished layout is drawn back onto the outer one.
            var layoutContext = context;

            _layout.SetSizeAndCheckIsNeedToRedraw(context, right, bottom);
            context = _layout.BeginRender(context);


            try
            {

                context.Clear(Color.Transparent);

                // Semi-transparent backdrop that covers only the main table.
                context.FillRectangle(Color.FromArgb(160, Color.Black), new Rectangle(0, 0, right, bottom));

                var textFormat = new RenderStringFormat { Alignment = StringAlignment.Near };

                var textColor = Color.Yellow;
                context.DrawString($"{_font.FontFamily}: '{(int) _font.Size}'", _font, Color.DodgerBlue, nameX,
                    y);
                context.DrawString(context.Name, _font, Color.WhiteSmoke,
                    nameX + context.MeasureString($"{_font.FontFamily}: '{(int) _font.Size}'", _font).Width, y);

                var fpsx = loadX - fpsOffset;
                var fpsText = _averageFps.GetSum().ToString("00");
                context.DrawString("FPS:", _font, Color.DodgerBlue, fpsx, y);
                context.DrawString(fpsText, _font, Color.WhiteSmoke, fpsx + context.MeasureString("FPS:", _font).Width, y);

                y += fSize + 5;
                context.DrawString("Имя", _font, textColor, nameX, y);
                context.DrawString("Вызовов", _font, textColor, callsX, y, textFormat);
                context.DrawString("Время (в мсек)", _font, textColor, timeX, y, textFormat);
                context.DrawString("Загруженность", _font, textColor, loadX, y, textFormat);

                y += fSize;
                // Sum of all watcher times, used as the denominator for each load share.
                double total = this._renderProfiler.Watchers.Values.Sum(w => w.TotalTime);
                textColor = Color.WhiteSmoke;
                foreach (KeyValuePair<string, UnitWatcher> rateWatcher in this._renderProfiler.Watchers)
                {
                    UnitWatcher unitWatcher = rateWatcher.Value;
                    context.DrawString(unitWatcher.Name, _font, textColor, nameX, y);
                    context.DrawString(unitWatcher.Count.ToString(), _font, textColor, callsX, y, textFormat);
                    context.DrawString(unitWatcher.TotalTime.ToString("0.0"), _font, textColor, timeX, y,
                        textFormat);
                    // The percent format multiplies by 100, so a ratio of 0.25 is shown as 25.0 %.
                    context.DrawString((unitWatcher.TotalTime / total).ToString("00.0 %"), _font, textColor, loadX,
                        y, textFormat);
                    y += fSize;
                }

                foreach (KeyValuePair<string, string> keyValuePair in this._renderProfiler.CustomCounters)
                {
                    keyValuePair.Deconstruct(out var key, out var value);
                    context.DrawString(key, _font, textColor, nameX, y);
                    // Counter values are placed in the time column.
                    context.DrawString(value, _font, textColor, timeX, y, textFormat);
                    y += fSize;
                }

                // The early return still runs the finally block, so the layout is completed and
                // drawn.
                if (this._customWatchers.Count < 1)
                    return;
                // Moves the side-panel columns right by colCountW plus the gap between timeX and
                // loadX, to make room for the processor and memory columns.
                x += colCountW + timeX - loadX;
                x1 += colCountW + timeX - loadX;
                callsX += colCountW;
                timeX += colCountW;
                var panelWidth = x1 + 10;
                var panelHeight = rowH + fSize;
                foreach (KeyValuePair<string, Dictionary<string, UnitWatcher>> customWatcher in this._customWatchers)
                    panelHeight += fSize * (customWatcher.Value.Values.Count + 1);
                // When the context is too narrow to fit the panel beside the table, the panel is
                // drawn below it at the left edge, and y continues from the end of the table.
                if (context.Size.Width < right + panelWidth)
                {
                    context.FillRectangle(Color.FromArgb(192, Color.Black), new Rectangle(0, bottom, panelWidth, panelHeight));
                    y += 10;
                }
                else
                {
                    // The right-aligned panel starts at the top, so it gets an extra header row,
                    // and y restarts near the top.
                    panelHeight += fSize + 5;
                    context.FillRectangle(Color.FromArgb(192, Color.Black), new Rectangle(context.Size.Width - panelWidth, 0, panelWidth, panelHeight));
                    y = 10 + fSize + 5;
                    var panelLeft = context.Size.Width - panelWidth;
                    // Every column is shifted by the panel's left edge so the same offsets work
                    // inside the right-hand panel.
                    nameX += panelLeft;
                    callsX += panelLeft;
                    timeX += panelLeft;
                    x += panelLeft;
                    x1 += panelLeft;
                }

                textColor = Color.Yellow;
                context.DrawString("Имя", _font, textColor, nameX, y);
                context.DrawString("Вызовов", _font, textColor, callsX, y, textFormat);
                context.DrawString("Время (в мсек)", _font, textColor, timeX, y, textFormat);
                context.DrawString("Процессор", _font, textColor, x, y, textFormat);
                context.DrawString("Память", _font, textColor, x1, y, textFormat);
                y += fSize;
                foreach (KeyValuePair<string, Dictionary<string, UnitWatcher>> customWatcher in this._customWatchers)
                {
                    textColor = Color.DodgerBlue;
                    context.DrawString(customWatcher.Key, _font, textColor, nameX, y);
                    y += fSize;
                    foreach (UnitWatcher unitWatcher in customWatcher.Value.Values)
                    {
                        textColor = Color.WhiteSmoke;
                        // Watcher names are indented 10 under their group heading. The processor
                        // and memory columns have headers only; no values are drawn under them.
                        context.DrawString(unitWatcher.Name, _font, textColor, nameX + 10, y);
                        context.DrawString(unitWatcher.Count.ToString(), _font, textColor, callsX, y, textFormat);
                        context.DrawString(unitWatcher.TotalTime.ToString("0.0"), _font, textColor, timeX, y, textFormat);
                        y += fSize;
                    }
                }
            }
            finally
            {
                // EndRender must run before DrawLayout so the freshly built image is the one
                // copied to the outer context.
                _layout.EndRender(context);
                layoutContext.DrawLayout(_layout, new Point(0, 0));
            }

            // Масштабирует параметр в соответствие с шириной контрола.
            void ScaleW(ref int value)
            {
                // The cast truncates, so a result of 52.5 becomes 52.
                value = (int) (value * actualSize.Width);
            }

            // Масштабирует параметр в соответствие с высотой контрола.
            void ScaleH(ref int value)
            {
                value = (int) (value * actualSize.Height);
            }
        }

        /// <summary>
        /// Метод, сбрасывающий значения выполнения функций.
        /// </summary>
        internal void ResetAllWatchers()
        {
            // Clears both the profiler's own watchers and every grouped watcher, keeping the main
            // table and the side panel in step.
            this._renderProfiler.Reset();
            foreach (KeyValuePair<string, Dictionary<string, UnitWatcher>> customWatcher in this._customWatchers)
            {
                foreach (UnitWatcher unitWatcher in customWatcher.Value.Values)
                    unitWatcher.Reset();
            }
        }

        
        #endregion
    }
}
