/*
 * Builds the compact print form of a distribution board from its simplified-view position and
 * size: one box filled with a stacked column of header-style text lines and no circuit rows. The
 * constructor lays lines out top to bottom with a running offset. It adds a Zs/Lpf line only when
 * either value is present, plus one line per non-empty line of the board's additional view text
 * and user notes. Render then draws the box and each line that was created.
 */
using System;
using System.Collections.Generic;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using ElectricalDesigner.Core;

namespace ElectricalDesigner.Printing
{
    public class  DistributionBoardPrintEntity_Simple : Entity
    {

        private DistributionBoard _board = null;

        private Garrora.Printing.Interfaces.IRectangle rBoarder = null;
        private Garrora.Printing.Interfaces.IRectangle rHeader = null;


        private TextEntity tDesignation = null;
        private List<TextEntity> AdditionalText { get; set; } = new List<TextEntity>();
        private TextEntity tLocation = null;
        private TextEntity tFedFrom = null;

        private List<TextEntity> tCircuits = null;
        private System.Drawing.PointF _PageGridOffset;

        public DistributionBoardPrintEntity_Simple()
            : base()
        {
        }

        public DistributionBoardPrintEntity_Simple(DistributionBoard board, System.Drawing.PointF PageGridOffset, float scale) : this()
        {
            _PageGridOffset = PageGridOffset;
            _board = board;
            // Position and size come from the _Simplified members, so this layout is independent
            // of the full board layout.
            float x = board.X_Simplified + PageGridOffset.X;
            float y = board.Y_Simplified + PageGridOffset.Y;

            // Ytmp is the running vertical offset from the box top; each added text line moves it
            // down 0.15.
            float Ytmp = 0.0f;

            //  Rects
            #region Rects
            rBoarder = new Garrora.Printing.Shared.Entities.RectangleEntity();
            rBoarder.Transform.X = x;
            rBoarder.Transform.Y = y;
            rBoarder.Size.Width = board.Width_Simplified;
            rBoarder.Size.Height = board.Height_Simplified;

            // The header is given the same size as the border, so the whole simplified box carries
            // the header style.
            rHeader = new Garrora.Printing.Shared.Entities.RectangleEntity();
            rHeader.Transform.X = x;
            rHeader.Transform.Y = y;
            rHeader.Size.Width = board.Width_Simplified;
            rHeader.Size.Height = board.Height_Simplified;
            rHeader.ClassName = "stBoardHeader";

            #endregion Rects

            #region Texts
            tDesignation = new TextEntity();
            // For example, designation DB1 with NoOfPhases 3 gives "DB1 (3 Phase)".
            tDesignation.Text = string.Format("{0} ({1} Phase)", _board.Designation, _board.NoOfPhases);
            tDesignation.Transform.X = rHeader.Transform.X;
            tDesignation.Transform.Y = rHeader.Transform.Y;
            tDesignation.ClassName = "stWhiteText";
            Ytmp += 0.15f;

            // This line is created when either value is non-empty and stays null otherwise. With
            // only Zs set to "0.35" it reads "0.35Ω , kA", and every later line moves down one
            // step.
            if ((!String.IsNullOrEmpty(_board.Zs)) || (!String.IsNullOrEmpty(_board.Lpf)))
            {
                tLocation = new TextEntity();
                tLocation.Text = string.Format("{0}Ω ,{1} kA", _board.Zs, _board.Lpf);
                tLocation.Transform.X = rHeader.Transform.X;
                tLocation.Transform.Y = rHeader.Transform.Y + Ytmp;
                tLocation.ClassName = "stWhiteText";
                Ytmp += 0.15f;
            }
            tFedFrom = new TextEntity();
            tFedFrom.Text = _board.FedFrom;
            tFedFrom.Transform.X = rHeader.Transform.X;
            // The supply line lands at +0.15 when there is no Zs/Lpf line, or at +0.30 when there
            // is one.
            tFedFrom.Transform.Y = rHeader.Transform.Y + Ytmp;
            tFedFrom.ClassName = "stWhiteText";
            Ytmp += 0.15f;
            string[] TextToShow;

            {
                if (!string.IsNullOrEmpty(board.AdditionalSimplifiedViewText))
                {
                    // Splitting on both CR and LF with empty entries removed turns "A\r\n\r\nB"
                    // into just two lines, so line-ending style and blank lines add no extra rows.
                    TextToShow = board.AdditionalSimplifiedViewText.Split(new char[] { '\r', '\n' },
                                                               StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in TextToShow)
                    {
                        TextEntity tAdditionalEntity = new TextEntity();
                        tAdditionalEntity.Text = item;
                        tAdditionalEntity.Transform.X = rHeader.Transform.X;
                        // With no Zs/Lpf line and two additional lines, designation sits at +0,
                        // supply at +0.15, and the two lines at +0.30 and +0.45.
                        tAdditionalEntity.Transform.Y = rHeader.Transform.Y + Ytmp;
                        tAdditionalEntity.ClassName = "stWhiteText";
                        // Additional view text and user notes share one list and one running
                        // offset, so the notes continue directly beneath the additional lines.
                        this.AdditionalText.Add(tAdditionalEntity);
                        Ytmp += 0.15f;
                    }
                }
            }

            {
                if (!string.IsNullOrEmpty(board.UserNotes))
                {
                    // User notes follow the same split rule, reusing the TextToShow variable.
                    TextToShow = board.UserNotes.Split(new char[]{ '\r', '\n' },
                                                               StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in TextToShow)
                    {
                        TextEntity tAdditionalEntity = new TextEntity();
                        tAdditionalEntity.Text = item;
                        tAdditionalEntity.Transform.X = rHeader.Transform.X;
                        tAdditionalEntity.Transform.Y = rHeader.Transform.Y + Ytmp;
                        tAdditionalEntity.ClassName = "stWhiteText";
                        this.AdditionalText.Add(tAdditionalEntity);
                        Ytmp += 0.15f;
                    }
                }
            }

            #endregion Texts           
        }

        public override object Clone()
        {
            return null;
        }

        public override int Render(IRenderer renderer)
        {
            #region Rect
            renderer.DrawRectangle(rHeader);
            renderer.DrawRectangle(rBoarder);
            #endregion Rect

            #region Text
            renderer.DrawString(tDesignation);
            // tLocation exists only when Zs or Lpf was set in the constructor, hence the null
            // check.
            if (this.tLocation != null)
            {
                renderer.DrawString(tLocation);
            }
            renderer.DrawString(tFedFrom);

            if (AdditionalText != null)
                foreach (var item in AdditionalText)
                {
                    renderer.DrawString(item);
                }
            #endregion Text

            return 4 + 1;
        }

    }
}
