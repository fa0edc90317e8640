using Garrora.Printing.Shared.Document;
using System;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Core;
using System.Xml.Serialization;
using Garrora.Printing.Parse;
using System.Linq;
using Garrora.Printing.Binding;
using System.Windows.Forms;

namespace Garrora.Printing.Shared.Entities
{
    /// <summary>
    /// Container whose children flow vertically or horizontally. It is split across columns and
    /// pages when its content overflows.
    /// </summary>
    public class FlowContainerEntity : Entity, Interfaces.IHasTransform, Interfaces.IHasSize, Interfaces.IRenderable
    {
        public enum eFlowDirection
        {
            Vertical,
            Horizontal
        }

        [XmlIgnore]
        public override string HelpContext => "https://help.reportdesigner.example/49";

        private eFlowDirection _Direction = eFlowDirection.Vertical;
        public eFlowDirection Direction 
        { 
            get => _Direction; 
            set 
            {
                // Spacers are resized only when the direction actually changes.
                if(_Direction != value)
                {
                    _Direction = value;
                    UpdateFlowSpacers();
                }
            }
        } 
        public string BindingProperty { get; set; }
        TransformComponent _Transfrom;
        SizeComponent _Size;
        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }
        
        [RefCopy]
        [XmlIgnore]
        public TemplateListBinder Binding { get; set; }
        public float ItemSpacing { get; set; } = 0.5f;//Maintained but no longer used
        public float ItemSpacingHorizontal { get; set; } = 0.5f;

        /// <summary>
        /// When you have a multi-column DocumentOutline and a LayoutFlow, the flow is contained by the bounds assoicated with that column in the document. This means 
        /// we lose the ability to flow items outside of this container and continue into the next column or onto the next page.
        /// To alleviate this issue, the FlowOffset property can be used to push the flow point for subsequent items down, 
        /// allowing it to effectively escape the current column & page and continue onto the next extents
        /// </summary>
        public Vector2f FlowOffset { get; set; } = new Vector2f { X=0, Y=0};
        public int FlowIndex { get; set; }
        public bool PushLastItemToExtent { get; set; } = false;

        public FlowContainerEntity()
        {
            Size = new SizeComponent { Width = 1.0f, Height = 1.0f,  WidthUseage = eTransformUseage.Explicit };
            Transform = new TransformComponent();
        }

        public override object Clone()
        {
            return Core.ObjctCopy.Copy<FlowContainerEntity>(this);
        }

        /// <summary>
        /// Flow state is reset on every render, so a re-render starts again from the first child.
        /// </summary>
        public override int Render(Interfaces.IRenderer renderer)
        {
            FlowOffset = new Vector2f();
            FlowIndex = 0;
            Finished = false;
            renderer.DrawFlowContainer(this);
            return 1;
        }

        public System.Drawing.SizeF GetSize(Interfaces.IRenderer renderer)
        {
            return new System.Drawing.SizeF(Size.GetWidth(renderer.DPIX), Size.GetHeight(renderer.DPIY));
        }

        public System.Drawing.SizeF GetSize()
        {
            return new System.Drawing.SizeF(Size.Width, Size.Height);
        }

        internal bool Finished;
        /// <summary>
        /// Split a flow container when content overflow. A flow container is a special container, it contains all the flowable content. So when
        /// we split it we need to copy all the remaining flowable content elements into a new container and call split on the page
        /// </summary>
        public override void Split(Entity original, WrapComponent wrapInfo)
        {
            // The continuation container starts flowing from its own top.
            FlowOffset = new Vector2f { X = 0, Y = 0 };
            WrapComponent.WrapItemIndex = wrapInfo.WrapIndex;
            // This copy's flow index is captured before the reset. It picks the child that was
            // being rendered when the overflow happened.
            var flowIdx = FlowIndex;
            FlowIndex = 0;
            FlowContainerEntity org = original as FlowContainerEntity;
            if(org != null)
            {
                org.Finished = true;
                // Children from the original's flow index onward move into this container,
                // including the item in progress.
                var remainingChildren = org.Children.GetRange(org.FlowIndex, org.Children.Count - org.FlowIndex);
                this.Children.Clear();
                bool flowEscapePageColumnContainers = org.PushLastItemToExtent;
                // The flag moves to the continuation container and is cleared on the original, so
                // only the last container pushes to the extent.
                org.PushLastItemToExtent = false;
                this.PushLastItemToExtent = flowEscapePageColumnContainers;
                                
                if (flowIdx >= 0 && flowIdx < org.Children.Count)
                {
                    var newCurrentItem = org.Children[flowIdx];

                    foreach (var child in remainingChildren)
                    {
                        if (child is TableEntity table)
                        {
                            // Tables are copied and split so they continue from the wrap point.
                            // The copy does not carry over the original's last rendered group.
                            var tNew = Core.ObjctCopy.Copy<Shared.Entities.TableEntity>(table);
                            tNew.LastRenderedGroup = string.Empty;
                            tNew.Split(table, wrapInfo);
                            Children.Add(tNew);
                        }
                        else if(child is FormattedTextEntity ftEntity && newCurrentItem == child)
                        {
                            var ftEntityNew = Core.ObjctCopy.Copy<Shared.Entities.FormattedTextEntity>(ftEntity);
                            ftEntityNew.Split(ftEntity, wrapInfo);
                            Children.Add(ftEntityNew);
                        }
                        else
                        {
                            Children.Add(child);
                        }
                    }

                    //
                    // Delete the items after the current flow index position that have been split off
                    //
                    org.Children.RemoveRange(org.FlowIndex + 1, org.Children.Count - (org.FlowIndex + 1));
                }
            }
            base.Split(original, wrapInfo);
        }

        /// <summary>
        /// Horizontal spacers are 0.25 wide and take the parent's height. Vertical spacers are 0.25
        /// high and take the parent's width.
        /// </summary>
        private void UpdateFlowSpacers()
        {
            foreach(var element in this.Children)
            {
                SpacerEntity spacer = element as SpacerEntity;
                if (spacer != null)
                {
                    if(Direction == eFlowDirection.Horizontal)
                    {
                        spacer.Size.WidthUseage = eTransformUseage.Explicit;
                        spacer.Size.HeightUseage = eTransformUseage.UseParent;
                        spacer.Size.Width = .25f;
                    }
                    else
                    {
                        spacer.Size.HeightUseage = eTransformUseage.Explicit;
                        spacer.Size.Height = .25f;
                        spacer.Size.WidthUseage = eTransformUseage.UseParent;
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Flow Container";
        }
    }
}
