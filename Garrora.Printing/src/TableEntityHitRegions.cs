/*
 * Builds and hit-tests the preview's interactive regions for a table entity: strips for dragging
 * column block, band and column widths and band heights, plus column selection areas. The
 * constructor runs Update once for every region kind. Update lays out the header from the table's
 * resolved position and size, turning percentage widths and heights into display units, and reuses
 * regions keyed by table item and region type. CheckRegionHit later tests a mouse point against
 * each stored region after scaling it by zoom and rotating it about the table's rotation point,
 * returning the first match and marking it active.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.RendererTypes;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Garrora.Printing
{
    /// <summary>
    /// Creates hit regions for table entities in visual preview, for example columnblocks and rows to allow for resize.
    /// </summary>
    public class TableEntityHitRegionCreator
    {
        /// <summary>
        /// Renderer captured at construction; CheckRegionHit hit-tests against it rather than
        /// against a renderer passed per call.
        /// </summary>
        public IRenderer Renderer { get; private set; }

        public TableEntity TableEntity { get; private set; }

        /// <summary>
        /// Transform the renderer reports for the table entity, taken once at construction; Update
        /// and the hit test read the entity's own transform instead.
        /// </summary>
        public Transform Transform { get; private set; }

        public float Zoom { get; private set; }

        /// <summary>
        /// Regions in creation order. The hit test returns the first match, so this order decides
        /// which of overlapping regions wins. Regions are found again by item and type and reused,
        /// so their list positions stay stable across updates.
        /// </summary>
        public List<HitRegion> HitRegions { get; set; } = new List<HitRegion>();

        /// <summary>
        /// Creates table entity hit regions used in preview context
        /// </summary>
        public TableEntityHitRegionCreator(IRenderer renderer, TableEntity tableEntity, float zoom)
        {
            Renderer = renderer;
            TableEntity = tableEntity;
            Zoom = zoom;
            Transform = Renderer.Transform(TableEntity);

            // Builds every region kind once, so the list is populated before any hit test.
            Update(renderer, zoom, UpdateType.All);
        }

        public void Draw(IRenderer renderer)
        {
        }

        /// <summary>
        /// Only the kinds named by updateType are recalculated; other existing regions keep their
        /// bounds. Bounds are in unscaled display units at the table's layout position; zoom and
        /// rotation are applied only when hit-testing.
        /// </summary>
        public void Update(IRenderer renderer, float zoom, UpdateType updateType)
        {
            if (renderer == null)
            {
                return;
            }

            // Worked: DPIX 192 gives scale 2 and DPI 192 / 2 = 96, so for a nonzero DPIX the DPI
            // comes out at 96.
            float scale = renderer.DPIX / 96.0f;
            var DPI = renderer.DPIX / scale;
            var entity = TableEntity as IHasTransform;
            var tableEntity = TableEntity as TableEntity;

            var transformList = TableEntity.ResolveTransform();
            var rotation = transformList.Sum(o => o.Rotation);
            float x = 0f;
            float y = 0f;
            // With a non-default translation type the position is the sum of every transform in
            // the resolved chain; otherwise only the entity's own offset is used.
            if (entity.Transform.TranslationUseage != default(TranslationType))
            {
                x = transformList.Sum(o => o.GetX(DPI));
                y = transformList.Sum(o => o.GetY(DPI));
            }
            else
            {
                x = entity.Transform.GetX(DPI);
                y = entity.Transform.GetY(DPI);
            }

            float width = ((IRenderable)tableEntity).GetSize(renderer).Width * entity.Transform.Scale;
            float height = ((IRenderable)tableEntity).GetSize(renderer).Height * entity.Transform.Scale;

            if (TableEntity != null)
            {
                // The resolved size replaces the renderer-measured size; both are multiplied by
                // the entity's scale.
                SizeContainer container = TableEntity.ResolveSize();

                width = container.Size.GetWidth(DPI) * entity.Transform.Scale;
                height = container.Size.GetHeight(DPI) * entity.Transform.Scale;
            }

            var rotationPoint = new Vector2f(x, y);
            float origin_x = (float)rotationPoint.X;
            float origin_y = (float)rotationPoint.Y;

            // All band and column geometry below sits inside this header strip, measured down from
            // origin_y.
            float headerHeight = TableEntity.HeaderHeight * DPI;

            // Index in HitRegions of the previous block's divider, so the next block's bounds can
            // be added to it as well; -1 until a divider exists.
            int lastColumnBlockIndex = -1;
            for (int c = 0; c < TableEntity.ColumnBlocks.Count; c++)
            {
                // Block widths are percentages of the table width: with width 800 and Width 25 the
                // block spans 200 units from origin_x, which advances by that amount at the end of
                // each pass.
                ColumnBlock block = TableEntity.ColumnBlocks[c];

                //column block resize between column blocks
                float columnBlockWidthAbs = block.Width / 100 * width;
                float y_temp = origin_y;

                //only allow resizing between column blocks
                if (block != TableEntity.ColumnBlocks.Last() && updateType == UpdateType.All)
                {
                    var columnBlockArea = GetOrCreateRegion(block, RegionType.BlockWidthResize);
                    // A 6-unit-wide strip from 2 units left of the block's right edge to 4 units
                    // past it, covering the full header height.
                    columnBlockArea.Bounds = new System.Drawing.RectangleF(origin_x + columnBlockWidthAbs - 2, y_temp, 6, headerHeight);
                    columnBlockArea.ParentDisplayWidth = width;

                    var cbItemBounds = new System.Drawing.RectangleF(origin_x, y_temp, columnBlockWidthAbs, headerHeight);
                    // Each divider highlights the block on its left here and, through
                    // lastColumnBlockIndex, the block on its right on the next pass.
                    columnBlockArea.HighlightBounds.Add(cbItemBounds);

                    if (lastColumnBlockIndex >= 0)
                    {
                        HitRegions[lastColumnBlockIndex].HighlightBounds.Add(cbItemBounds);
                    }
                    lastColumnBlockIndex = HitRegions.IndexOf(columnBlockArea);
                }
                else
                {
                    // The last block gets no divider, but its bounds still go to the previous
                    // divider's highlights. This branch also runs for every block when updateType
                    // is not All; lastColumnBlockIndex then stays -1 and nothing is added.
                    var cbItemBounds = new System.Drawing.RectangleF(origin_x, y_temp, columnBlockWidthAbs, headerHeight);

                    if (c > 0 && lastColumnBlockIndex > -1)
                    {
                        HitRegions[lastColumnBlockIndex].HighlightBounds.Add(cbItemBounds);
                    }
                }

                if (block.Bands.Count > 0)
                {
                    // Vertical offset of the current band level; it starts at the header top and
                    // grows by one level height per pass.
                    float currentBandHeight = y_temp;
                    // Level indexes 0 to Bands.Count - 1 are visited. A level with no bands
                    // creates no regions and adds a runningBandHeight of 0.
                    for (int lc = 0; lc < block.Bands.Count; lc++)
                    {
                        var bandItems = block.GetBandsByLevel(lc);

                        //allow resizing
                        float x_temp = origin_x;
                        float bandBottom = 0;
                        var levels = TableEntity.Bands.Select(b => b.Level).Distinct().ToList();
                        levels.Sort();

                        float runningBandHeight = 0.0f;
                        int lastBandItemIndex = -1;
                        for (int i = 0; i < bandItems.Count; i++)
                        {
                            // Band width is a percentage of the block width, and band height a
                            // percentage of the header height: with block 200, Width 50, header 96
                            // and Height 25, the band is 100 by 24.
                            float bandItemWidthAbs = columnBlockWidthAbs / 100 * bandItems[i].Width;
                            runningBandHeight = (headerHeight / 100) * bandItems[i].Height;

                            float xPos = x_temp;
                            // x_temp now marks the band's right edge, while xPos keeps its left
                            // edge as the start for its columns.
                            x_temp += bandItemWidthAbs;

                            // Every band but the last in a level with more than one band gets a
                            // width divider at its right edge. The divider is chained to its
                            // neighbour's highlights as with column blocks.
                            if (bandItems.Count > 1 && bandItems[i] != bandItems.Last())
                            {
                                //regular band resizing
                                if (updateType == UpdateType.All || updateType == UpdateType.Band)
                                {
                                    HitRegion bandLineHitRegion = GetOrCreateRegion(bandItems[i], RegionType.BandWidthResize);
                                    // The strip spans 4 units left of the band's right edge to 2
                                    // units past it, over the band's own vertical range.
                                    bandLineHitRegion.Bounds = new RectangleF(x_temp - 4, currentBandHeight, 6, runningBandHeight);
                                    bandLineHitRegion.ParentDisplayWidth = columnBlockWidthAbs;

                                    RectangleF bandItemBounds = new RectangleF(x_temp - bandItemWidthAbs, currentBandHeight, bandItemWidthAbs, runningBandHeight);
                                    bandLineHitRegion.HighlightBounds.Add(bandItemBounds);

                                    if (i > 0 && lastBandItemIndex > -1)
                                    {
                                        HitRegions[lastBandItemIndex].HighlightBounds.Add(bandItemBounds);
                                    }
                                    lastBandItemIndex = HitRegions.IndexOf(bandLineHitRegion);
                                }
                            }
                            else if (bandItems.Count > 1 && bandItems[i] == bandItems.Last())
                            {
                                // The last band in the level only adds its bounds to the previous
                                // divider's highlights.
                                if (updateType == UpdateType.All || updateType == UpdateType.Band)
                                {
                                    RectangleF bandItemBounds = new RectangleF(x_temp - bandItemWidthAbs, currentBandHeight, bandItemWidthAbs, runningBandHeight);
                                    if (i > 0 && lastBandItemIndex > -1)
                                    {
                                        HitRegions[lastBandItemIndex].HighlightBounds.Add(bandItemBounds);
                                    }
                                }
                            }

                            // Bottom edge of this band; its columns start here and the
                            // height-resize strip is centred on it.
                            bandBottom = currentBandHeight + runningBandHeight;

                            if (bandItems[i].Columns.Count > 0)
                            {
                                if (updateType == UpdateType.All || updateType == UpdateType.Column)
                                {
                                    // Columns fill from the band's bottom down to the bottom of
                                    // the header, so bands on earlier levels get taller columns.
                                    float columnHeight = (origin_y + headerHeight) - bandBottom;

                                    //resize a single column
                                    foreach (var column in bandItems[i].Columns)
                                    {
                                        // Column widths are percentages of the band width; xPos
                                        // advances to each column's right edge.
                                        float columnWidthAbs = bandItemWidthAbs / 100 * column.Width;
                                        xPos += columnWidthAbs;

                                        //column select hitregion
                                        HitRegion selectColumnHitRegion = GetOrCreateRegion(column, RegionType.ColumnSelect);
                                        // The select area is the column minus its right 4 units,
                                        // leaving the resize strip from xPos - 4 to xPos + 2 clear
                                        // of it.
                                        selectColumnHitRegion.Bounds = new RectangleF(xPos - columnWidthAbs, bandBottom, columnWidthAbs - 4, columnHeight);
                                        selectColumnHitRegion.ParentDisplayWidth = bandItemWidthAbs;
                                        // ParentX is the band's left edge, the origin the column
                                        // percentages are measured from.
                                        selectColumnHitRegion.ParentX = x_temp - bandItemWidthAbs;
                                        //column resize hitregion
                                        HitRegion columnResizeRegion = GetOrCreateRegion(column, RegionType.ColumnResize);
                                        columnResizeRegion.Bounds = new RectangleF(xPos - 4, bandBottom, 6, columnHeight);
                                        columnResizeRegion.ParentDisplayWidth = bandItemWidthAbs;
                                        columnResizeRegion.ParentX = x_temp - bandItemWidthAbs;
                                        columnResizeRegion.HighlightBounds.Add(new RectangleF(xPos - columnWidthAbs, bandBottom, columnWidthAbs, columnHeight));

                                    }
                                }
                            }

                            //resize band height
                            if (updateType == UpdateType.All || updateType == UpdateType.Band)
                            {
                                var horizontalLineHitRegion = GetOrCreateRegion(bandItems[i], RegionType.BandHeightResize);
                                // A 4-unit strip centred on the band's bottom edge across the band
                                // width; the header height it records is the base for the band's
                                // Height percentage.
                                horizontalLineHitRegion.Bounds = new RectangleF(x_temp - bandItemWidthAbs, bandBottom - 2, bandItemWidthAbs, 4);
                                horizontalLineHitRegion.ParentDisplayHeight = headerHeight;

                                horizontalLineHitRegion.HighlightBounds.Add(new RectangleF(x_temp - bandItemWidthAbs, bandBottom - runningBandHeight, bandItemWidthAbs, runningBandHeight));
                            }
                        }
                        // Advances by the height of the level's last band item, because
                        // runningBandHeight is overwritten per item; bands in one level are thus
                        // stacked as if they shared that height.
                        currentBandHeight += runningBandHeight;
                    }
                }
                origin_x += columnBlockWidthAbs;
            }
            // Clears Active on every region after a rebuild; RegionHitTest sets it again on a
            // match.
            HitRegions.ForEach(o => o.Active = false);
        }

        /// <summary>
        /// Reuses the region for the same item and type, keeping its list position, or appends a
        /// new one. Clearing HighlightBounds stops repeated updates from piling up rectangles. The
        /// additions to the previous divider happen after that divider was fetched, so they are not
        /// cleared.
        /// </summary>
        private HitRegion GetOrCreateRegion(TableItem item, RegionType type)
        {
            var region = HitRegions.Find(o => o.TableItem == item && o.RegionType == type);
            if (region == null)
            {
                region = new HitRegion() { TableItem = item, RegionType = type };
                HitRegions.Add(region);
            }
            region.HighlightBounds.Clear();
            return region;
        }

        public HitRegion CheckRegionHit(float x, float y, float zoom)
        {
            // Uses the renderer stored at construction; x and y are compared in zoomed
            // coordinates.
            HitRegion region = RegionHitTest(x, y, Renderer, zoom);
            return region;
        }

        /// <summary>
        /// Repeats Update's position and size calculation, then tests the point against each
        /// region's zoomed and rotated rectangle.
        /// </summary>
        private HitRegion RegionHitTest(float x, float y, IRenderer renderer, float zoom)
        {
            if (renderer == null)
            {
                return null;
            }

            float scale = renderer.DPIX / 96.0f;
            var DPI = renderer.DPIX / scale;
            var entity = TableEntity as IHasTransform;
            var tableEntity = TableEntity as TableEntity;

            var transformList = TableEntity.ResolveTransform();
            var rotation = transformList.Sum(o => o.Rotation);
            float xa = 0f;
            float ya = 0f;
            if (entity.Transform.TranslationUseage != default(TranslationType))
            {
                xa = transformList.Sum(o => o.GetX(DPI));
                ya = transformList.Sum(o => o.GetY(DPI));
            }
            else
            {
                xa = entity.Transform.GetX(DPI);
                ya = entity.Transform.GetY(DPI);
            }

            float width = ((IRenderable)tableEntity).GetSize(renderer).Width * entity.Transform.Scale;
            float height = ((IRenderable)tableEntity).GetSize(renderer).Height * entity.Transform.Scale;

            if (TableEntity != null)
            {
                SizeContainer container = TableEntity.ResolveSize();

                width = container.Size.GetWidth(DPI) * entity.Transform.Scale;
                height = container.Size.GetHeight(DPI) * entity.Transform.Scale;
            }

            var rotationPoint = new Vector2f(xa, ya);
            var navSize = new System.Drawing.SizeF(width, height);
            // The rotation centre comes from the first resolved transform and the rotator's size
            // divided by DPI. First throws if the resolved transform list is empty.
            var clone = transformList.First();
            var rotator = TableEntity.ResolveRotator();

            var s = rotator.GetSize(renderer);
            s.Width /= DPI;
            s.Height /= DPI;
            var rp = clone.GetRoationPoint(s, clone.Scale, DPI);
            // Rotation point in display units: that transform's offset plus the pivot it reports.
            rotationPoint = new Vector2f(clone.GetX(DPI) + rp.X, clone.GetY(DPI) + rp.Y);

            // Regions are tested in list order and the first containing the point is returned, so
            // earlier-created regions win where strips overlap.
            foreach (HitRegion region in HitRegions)
            {
                //the hitregion rectangle scaled by mouse zoom
                float bLeft = region.Bounds.Left * zoom;
                float bTop = region.Bounds.Top * zoom;
                float bRight = region.Bounds.Right * zoom;
                float bBottom = region.Bounds.Bottom * zoom;

                //the rotation center
                var vX = rotationPoint.X * zoom;
                var vY = rotationPoint.Y * zoom;

                //rotate each corner around the navigator center
                var t1 = MathsHelper.TransformedPoint(new System.Drawing.PointF(bLeft - vX, bTop - vY), rotation, zoom);
                var t2 = MathsHelper.TransformedPoint(new System.Drawing.PointF(bRight - vX, bTop - vY), rotation, zoom);
                var t3 = MathsHelper.TransformedPoint(new System.Drawing.PointF(bRight - vX, bBottom - vY), rotation, zoom);
                var t4 = MathsHelper.TransformedPoint(new System.Drawing.PointF(bLeft - vX, bBottom - vY), rotation, zoom);

                //translate by nav position
                t1.Translate(vX, vY);
                t2.Translate(vX, vY);
                t3.Translate(vX, vY);
                t4.Translate(vX, vY);

                //detect if mouse is over the rotated view port
                if (MathsHelper.PointInRectangle(t1, t2, t3, t4, new Vector2d() { X = x, Y = y }))
                {
                    // Only the matched region is marked active here; the others keep their current
                    // Active value.
                    region.Active = true;
                    return region;
                }
            }

            // Null when no region contains the point.
            return null;
        }
    }

    /// <summary>
    /// Manage hit regions on surface for table, this class helps determine mouse interaction on surface
    /// </summary>
    public class HitRegion
    {
        /// <summary>
        /// Set by the hit test on a match, and cleared for all regions at the end of each Update.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Grab area in unscaled display units, before zoom and rotation are applied.
        /// </summary>
        public System.Drawing.RectangleF Bounds { get; set; }

        public RegionType RegionType { get; set; }

        /// <summary>
        /// Table item this region acts on; together with RegionType it identifies the region for
        /// reuse.
        /// </summary>
        public TableItem TableItem { get; set; }

        /// <summary>
        /// Left edge of the containing band; it is set only for column regions.
        /// </summary>
        public float ParentX { get; set; }

        public float ParentY { get; set; }

        /// <summary>
        /// Display width of the element the item's percentage width is taken from: the table for
        /// block dividers, the block for band dividers, the band for columns.
        /// </summary>
        public float ParentDisplayWidth { get; set; }

        /// <summary>
        /// Header height for band height regions, the base of the band's percentage height.
        /// </summary>
        public float ParentDisplayHeight { get; set; }

        /// <summary>
        /// Rectangles for the region's highlight; a divider holds the elements on both of its
        /// sides.
        /// </summary>
        public List<System.Drawing.RectangleF> HighlightBounds { get; set; }

        public bool IsMouseOver { get; set; }


        public HitRegion()
        {
            // Starts the list empty, so Update can add to it and GetOrCreateRegion can clear it
            // without a null check.
            HighlightBounds = new List<System.Drawing.RectangleF>();
        }
    }
}
