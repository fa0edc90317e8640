/*
 * Defines the abstract base for every printable element: a tree node that owns its Children list,
 * keeps a Parent back-reference, and carries layout state used for rendering and interactive
 * editing. Tree helpers such as Add, Insert, MakeChild, CloneDeep and SetParent keep Parent links
 * in step with Children. Searches such as Find, FindByID, FindByType and Root walk the tree down
 * or up. ResolveTransform stacks this entity's transform with its inherited ancestors' transforms
 * and caches the summed offsets and rotation in the Stored properties. HitTest, Move and
 * SizeEntity use that stack to turn screen pixels into inch-based changes that account for zoom
 * and inherited rotation. Styles are looked up through a static request event shared by all
 * entities, and a style that is missing is pushed back to the document through an instance event.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared
{
    /// <summary>
    /// Base <see cref="Entity"/>
    /// </summary>
    [XmlInclude(typeof(LineEntity))]
    [XmlInclude(typeof(RootEntity))]
    [XmlInclude(typeof(UDFEntity))]
    [XmlInclude(typeof(TextEntity))]
    [XmlInclude(typeof(RectangleEntity))]
    [XmlInclude(typeof(ImageEntity))]
    [XmlInclude(typeof(SignatureEntity))]
    [XmlInclude(typeof(PageEntity))]
    [XmlInclude(typeof(TableEntity))]
    [XmlInclude(typeof(PageNumberEntity))]
    [XmlInclude(typeof(FlowContainerEntity))]
    [XmlInclude(typeof(ActionListEntity))]
    [XmlInclude(typeof(SpacerEntity))]
    [XmlInclude(typeof(FormattedTextEntity))]
    [XmlInclude(typeof(GridEntity))]
    public abstract partial class Entity : IEntity, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new entity counts as dirty. MakeDirty sets it on this entity and its
        /// direct children, and ResolveTransform clears it after refreshing the Stored values.
        /// </summary>
        public bool IsDirty { get; set; } = true;
        /// <summary>
        /// Backing field for Visible, defaulting to shown. Both serializers ignore Visible, so a
        /// loaded entity starts visible.
        /// </summary>
        private bool _visible = true;
        /// <summary>
        /// Contains a list of child <see cref="Entity"/>s.
        /// </summary>
        public List<Entity> Children { get; set; } = new List<Entity>();

        /// <summary>
        /// Entity's formatting behaviour in relation to wrapping between <see cref="PageEntity"/>.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public WrapComponent WrapComponent { get; set; } = new WrapComponent();
        /// <summary>
        /// Abstract method to render <see cref="Entity"/> using a renderer implementing <see cref="IRenderer"/>
        /// </summary>
        /// <param name="renderer"></param>
        /// <returns></returns>
        public abstract int Render(IRenderer renderer);
        /// <summary>
        /// Clones current instance.
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

       

    }
    public abstract partial class Entity : IEntity
    {
       
        /// <summary>
        /// Help Text page 
        /// </summary>
        [XmlIgnore]
        public virtual string HelpContext { get; }

        /// <summary>
        /// Defines the aspect ratio of the entity should be maintianed during sizing.
        /// </summary>
        public virtual bool MaintainAspect { get; set; } = false;
        /// <summary>
        /// Only XmlSerializer ignores this property, so Newtonsoft JSON serialization still writes
        /// it.
        /// </summary>
        [XmlIgnore]
        public string PrintID { get; set; }

        /// <summary>
        /// Runtime-only edit lock that neither serializer writes. CanEdit checks it on this entity
        /// and on the ancestors its walk reaches.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool Locked { get; set; }

        /// <summary>
        /// Runtime-only flag. CanView and CanEdit both walk it up the parent chain, so hiding a
        /// group makes everything inside it report as neither viewable nor editable.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool Visible { get => _visible; set => _visible = value; }

        public delegate void MakeDocumentDirtyHandler();
        public delegate void EntityChangedHandler(Entity e);
        /// <summary>
        /// Signatures for the two style events below. One hands a new StyleComponent to the
        /// document, and the other asks the document for the style registered under a class name.
        /// </summary>
        public delegate void PutStyleIntoDocumentHandler(StyleComponent style);
        public delegate StyleComponent RequestStyleFromDocumentHandler(string Class);

        /// <summary>
        /// Indicates stored x position before rendering.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public float StoredX { get; set; }
        /// <summary>
        /// Indicates stored y position before rendering.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public float StoredY { get; set; }
        /// <summary>
        /// Indicates stored width before rendering.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public float StoredWidth { get; set; }

        /// <summary>
        /// Indicates stored height before rendering.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public float StoredHeight { get; set; }

        /// <summary>
        /// Indicates stored rotation value before rendering.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public float StoredRotation { get; set; }

        /// <summary>
        /// RenderedSize of the entity
        /// </summary>
        [XmlIgnore]
        public SizeComponent RenderedSize { get; set; }

        /// <summary>
        /// Horizontal alignment choices. FullJustify has no counterpart in the vertical
        /// eVAlignment.
        /// </summary>
        public enum eAlignment
        {
            Near,
            Center,
            Far,
            FullJustify
        }

        public enum eVAlignment
        {
            Near,
            Center,
            Far
        }

        public enum ePageVisibility
        {
            Always,
            FirstPage,
            LastPage,
            Never
        }
        /// <summary>
        /// Defaults to Always, the enum's zero value.
        /// </summary>
        private ePageVisibility _PageVis;
        /// <summary>
        /// Raises PropertyChanged only when the value actually differs, so assigning the same value
        /// again notifies nobody.
        /// </summary>
        public ePageVisibility PageVisibility { get { return _PageVis; } set { if (_PageVis != value) {  _PageVis = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageVisibility))); } } }
        private string _ClassName;
        /// <summary>
        /// The name is stored first and then looked up through RequestStyle. If the result is
        /// DEFAULT_STYLE, which RequestStyle also returns when no handler is attached, a default
        /// style carrying this name is created and offered to the document through
        /// OnPutStyleIntoDocument. Because ClassName is not serializer-ignored, this also runs when
        /// a serializer assigns the property during loading.
        /// </summary>
        public string ClassName { get { return this._ClassName; } set { _ClassName = value;
                if (RequestStyle(value) == StyleComponent.DEFAULT_STYLE)
                {
                    var newStyle = StyleComponent.CreateDefaultInstance(value);
                    OnPutStyleIntoDocument?.Invoke(newStyle);
                }
            }
        }
        /// <summary>
        /// Reference to the parent <see cref="Entity"/>
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Entity Parent { get; set; }

        /// <summary>
        /// Indicates if the <see cref="Entity"/> is selected.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public virtual bool Selected { get; set; }

        /// <summary>
        /// Inserts a entity into <see cref="Children"/>
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="index"></param>
        public void Insert(Entity ent, int index)
        {
            // Parent is set before the range check, so the entity is attached in every case. An
            // index equal to Count inserts at the end. A negative or larger index falls back to
            // Add instead of throwing; for example, index 7 on a 3-child list appends the entity
            // as the fourth child.
            ent.Parent = this;
            if (index <= Children.Count && index >= 0)
            {
                Children.Insert(index, ent);
            }
            else
            {
                Children.Add(ent);
            }
        }

        /// <summary>
        /// Adds an entity to <see cref="Children"/>
        /// </summary>
        /// <param name="entity"></param>
        public void Add(Entity entity)
        {
            // Sets the back-reference without removing the entity from a previous parent's
            // Children. MakeChild performs that detach step before calling this.
            entity.Parent = this;
            Children.Add(entity);
        }

        /// <summary>
        /// Add a range of entity to parent
        /// </summary>
        /// <param name="entities"></param>
        public void AddRange(List<Entity> entities)
        {
            // Each entity goes through Add, so its Parent is set and list order is kept. A null
            // list throws on enumeration.
            foreach (var newEnt in entities)
            {
                Add(newEnt);
            }
        }

        /// <summary>
        /// Raised when an entity is selected via the document outline
        /// Can be used to open relevent and useful edit views
        /// </summary>
        /// <param name="doc"></param>
        public virtual void OnSelected(DocumentOutline doc)
        {

        }

        /// <summary>
        /// Depth-first pre-order walk that matches only the exact runtime type, so an instance of a
        /// subclass of T is not collected. The list is passed by ref but is only appended to and
        /// never replaced.
        /// </summary>
        private void FindByType<T>(Entity current, ref List<T> entities) where T : Entity
        {
            if (current.GetType() == typeof(T))
                entities.Add((T)current);

            foreach (var item in current.Children)
            {
                FindByType<T>(item, ref entities);
            }

        }

        /// <summary>
        /// Same effect as AddRange: each entity gets this entity as Parent and is appended in
        /// order.
        /// </summary>
        public void Add(List<Entity> entity)
        {
            foreach (var ent in entity)
            {
                ent.Parent = this;
                Children.Add(ent);
            }
        }

        /// <summary>
        /// Finds all <see cref="Entity"/> of specified <see cref="Type"/> within <see cref="Entity.Children"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> FindByType<T>() where T : Entity
        {
            // The search starts from the children, so this entity itself is never included even if
            // its type is T. Results come in document order, with each parent listed before its
            // descendants.
            var ret = new List<T>();
            foreach (var child in Children)
            {
                FindByType<T>(child, ref ret);
            }
            return ret;
        }

        protected void RaiseMakeDirty()
        {
        }

        public string OriginalPageID { get; set; }

        /// <summary>
        /// A unique ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Returns true if the entity 'contains' other entities
        /// </summary>
        /// <returns></returns>
        public bool IsContainer()
        {
            // Depends on the current child count, not on the entity type, so a group-like entity
            // with no children reports false.
            return Children.Count > 0;
        }

        /// <summary>
        /// Removes an entity
        /// </summary>
        /// <param name="entity"></param>
        public void Remove(Entity entity)
        {
            // Removes every entry that matches the given reference. The removed entity's Parent is
            // left unchanged; callers such as MakeChild overwrite it when they re-add the entity.
            Children.RemoveAll(o => { return o == entity; });
        }

        /// <summary>
        /// Removes all entities
        /// </summary>
        public void Clear()
        {
            // Only the list is emptied. The former children still point at this entity through
            // Parent.
            Children.Clear();
        }

        /// <summary>
        /// Configure parent & child proeprties of an entity
        /// </summary>
        /// <param name="parent"></param>
        public void SetParent(Entity parent)
        {
            // A PageEntity keeps whatever Parent it already had, but its descendants are still
            // relinked beneath it. Parent is ignored by both serializers, so a deserialized tree
            // has no Parent links until a recursive call like this restores them.
            if (!(this is PageEntity))
                this.Parent = parent;
            foreach (var child in Children)
                child.SetParent(this);
        }

        /// <summary>
        /// Finds the containing <see cref="PageEntity"/> for this <see cref="Entity"/>.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public PageEntity Root
        {
            // Walks up Parent until it reaches an entity whose runtime type is exactly PageEntity.
            // It returns this entity when it is itself such a page, and null when the chain ends
            // without one. A type derived from PageEntity does not match.
            get
            {
                Entity current = this;
                while (current != null && !(current.GetType() == typeof(PageEntity)))
                {
                    current = current.Parent;
                }
                return current as PageEntity;
            }
        }

        /// <summary>
        /// Combines the StoredX and StoredY cached by the last ResolveTransform with the current
        /// size. The cast throws InvalidCastException if the entity does not implement IHasSize.
        /// </summary>
        public RectangleF StoredBound()
        {
            var this_ = (IHasSize)this;
            return new RectangleF(this.StoredX, this.StoredY, this_.Size.Width, this_.Size.Height);
        }

        public bool Intersection(RectangleF area)
        {
            // Relies on the cached position, so the result is stale if the transform changed after
            // ResolveTransform last ran.
            return this.StoredBound().IntersectsWith(area);
        }

        /// <summary>
        /// Get entity by distance clicked. Scans all Datasets, Bands and Entities.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="renderer"></param>
        /// <param name="Exclusions">Entities to ignore in the search. Allow access to child entities that may be obscurred.</param>
        /// <returns></returns>
        public Entity Find(float X, float Y, IRenderer renderer, List<Entity> Exclusions = null, float zoom = 1.0f)
        {
            // Searches this entity's subtree depth-first. Passing entities in Exclusions lets a
            // caller skip an entity found on an earlier click and reach whatever lies beneath it.
            return Find(X, Y, this, renderer, Exclusions, zoom);
        }

        private Entity Find(float x, float y, Entity current, IRenderer renderer, List<Entity> Exclusions, float zoom)
        {
            Entity found = null;

            // Children are scanned from last to first, so the last-added child that contains the
            // point is returned ahead of its earlier siblings.
            for (int i = current.Children.Count - 1; i >= 0; i--)

            {
                Entity ent = current.Children[i];
                found = Find(x, y, ent, renderer, Exclusions, zoom);
                if (found != null)
                {
                    // An excluded hit does not end the search. The loop moves on to the previous
                    // sibling and finally tests current itself.
                    if (Exclusions == null || !Exclusions.Contains(found))
                    {
                       
                            return found;
                        
                        
                    }
                }
            }

            // current is tested only when no descendant qualified. HitTest is invoked on the
            // entity where the search started, with current passed as an argument, so that
            // entity's override is the one that decides.
            bool hit = HitTest(x, y, current, renderer, zoom);
            if (hit == true)
                return current;

            return null;
        }

        /// <summary>
        /// Depth-first search starting from the supplied node, not from this entity. Children are
        /// visited last to first, and the first match found is returned.
        /// </summary>
        public Entity FindByID(string ID, Entity current)
        {
            Entity found = null;
            for (int i = current.Children.Count - 1; i >= 0; i--)

            {
                Entity ent = current.Children[i];
                found = FindByID(ID, ent);
                if (found != null)
                {
                    return found;
                }
            }

            // current is compared only after all of its descendants, so a descendant with a
            // duplicate ID is returned ahead of its ancestor. String equality also lets a null ID
            // match an entity whose ID is null.
            if (current.ID == ID)
                return current;

            return null;
        }

        /// <summary>
        /// Used in rare scenerios where an entity must be cloned
        /// </summary>
        /// <param name="original"></param>
        /// <param name="wrapInfo"></param>
        public virtual void Split(Entity original, WrapComponent wrapInfo)
        {
        }

        /// <summary>
        /// Returns false for any entity that is not both IHasTransform and IRenderable. Otherwise
        /// it builds the entity's rectangle in inches and rotates the four corners around a pivot
        /// by the summed rotation. It then tests the click point against the resulting
        /// quadrilateral.
        /// </summary>
        protected virtual bool HitTest(float xPX, float yPX, Entity current, IRenderer renderer, float zoom)
        {
            // Screen pixels are divided by the zoom and then by 96. For example, a click at x =
            // 192 with zoom 2 becomes 1 inch.
            var xInch = xPX / zoom / 96;
            var yInch = yPX / zoom / 96;
            if (current is IHasTransform && current is IRenderable)
            {
                var hasTransform = (IHasTransform)current;
                var renderable = (IRenderable)current;
                // The stack holds this entity's transform plus each inherited ancestor transform,
                // so sums over it give the absolute offset and the total rotation.
                var transForms = current.ResolveTransform();

                // Rotations of all stacked transforms add up, so a child inside rotated groups
                // uses their combined angle.
                var rotate = transForms.Sum(o => o.Rotation);

                float x = 0;
                float y = 0;
                // With UseSelf, the entity's own X and Y are already absolute. Otherwise the
                // offsets of every stacked transform are added together.
                if (hasTransform.Transform.TranslationUseage != eTransformUseage.UseSelf)
                {
                    x = transForms.Sum(o => o.X);
                    y = transForms.Sum(o => o.Y);
                }
                else
                {
                    x = hasTransform.Transform.X;
                    y = hasTransform.Transform.Y;
                }
                // Starting size is the renderer-reported size multiplied by the transform's Scale.
                var width = renderable.GetSize(renderer).Width * hasTransform.Transform.Scale;
                var height = renderable.GetSize(renderer).Height * hasTransform.Transform.Scale;

                if (current is IHasSize)
                {
                    var current_ = (IHasSize)current;
                    // For IHasSize entities, SizeComponent.ResolveSize replaces the renderer size,
                    // and the result is still multiplied by Scale.
                    var size = SizeComponent.ResolveSize(current);
                    width = size.Size.Width * hasTransform.Transform.Scale;
                    height = size.Size.Height * hasTransform.Transform.Scale;
                }
                var Translation = new Vector2f(x, y);
                var Scale = new SizeF(width, height);
                // First on a Stack returns the most recently pushed item. That is the outermost
                // transform in the chain, or this entity's own transform when nothing was
                // inherited.
                var tf = transForms.First();

                // The pivot is the rotation point computed from the rotator's size, offset by the
                // outermost transform's position. A child therefore rotates about the same point
                // as the ancestor that ends its transform chain.
                var libSize = current.ResolveRotator().GetSize();

                var libSize1 = tf.GetRoationPoint(libSize, tf.Scale, renderer: 96f);

                var RotateFrom = new Vector2f(tf.X + libSize1.X, tf.Y + libSize1.Y);

                var scaled = Scale;

                float fromX = Translation.X;
                float fromY = Translation.Y;
                float toX = fromX + scaled.Width;
                float toY = fromY + scaled.Height;
                float px = RotateFrom.X;
                float py = RotateFrom.Y;

                // Each corner is shifted so the pivot sits at the origin, then rotated, then moved
                // back by Translate.
                var p1 = MathsHelper.TransformedPoint(new System.Drawing.PointF(fromX - px, fromY - py), rotate, zoom);
                var p2 = MathsHelper.TransformedPoint(new System.Drawing.PointF(toX - px, fromY - py), rotate, zoom);
                var p3 = MathsHelper.TransformedPoint(new System.Drawing.PointF(toX - px, toY - py), rotate, zoom);
                var p4 = MathsHelper.TransformedPoint(new System.Drawing.PointF(fromX - px, toY - py), rotate, zoom);

                p1.Translate(px, py);
                p2.Translate(px, py);
                p3.Translate(px, py);
                p4.Translate(px, py);

                // The click point is in inches, matching the corner coordinates built from
                // transform values.
                return MathsHelper.PointInRectangle(p1, p2, p3, p4, new Vector2d() { X = xInch, Y = yInch });

            }
            return false;
        }

        /// <summary>
        /// Applies a resize-handle drag. The pixel offset is rotated into the entity's unrotated
        /// frame and optionally constrained to keep the aspect ratio. It is then converted with
        /// ToInch at DPIX times RenderScale and split between position and size according to the
        /// handle grabbed. OnSizeChanged runs afterwards in every case, including the default
        /// branch and entities without IHasSize.
        /// </summary>
        public void SizeEntity(float offsetX, float offsetY, HitSquare hitSquare, IRenderer renderer)
        {
            // we minus the rotation because when we GetRotationPoint lines up the viewport rotating it positive.
            // instead we want to cancel out rotation from the point by using the negative rotation.

            var maintainAspectMult = 1;
            // Unchecked cast, so calling this on an entity without IHasTransform throws
            // InvalidCastException.
            var transformable = (IHasTransform)this;

            var rotater = -TransformComponent.ResolveTranform(transformable).RotationStack.Sum(o => o.Rotation);

            // Dragging TopLeft or BottomRight outward moves both offsets in the same direction,
            // while TopRight and BottomLeft move them in opposite directions, hence the -1. Edge
            // handles keep the multiplier at 1.
            if (hitSquare.Location == HitSquare.eLocation.TopLeft || hitSquare.Location == HitSquare.eLocation.BottomRight)
            {
                maintainAspectMult = 1;
            }
            else if (hitSquare.Location == HitSquare.eLocation.TopRight || hitSquare.Location == HitSquare.eLocation.BottomLeft)
            {
                maintainAspectMult = -1;
            }
            Vector2d intersectPoint;
                // Aspect locking casts to IHasSize, which throws when MaintainAspect is true on an
                // entity without a size.
                if (MaintainAspect)
                {
                    var sizeable = (IHasSize)this;
                    var verticalComparison = offsetX / sizeable.Size.Width;
                    var horizontalComparison = offsetY / sizeable.Size.Height;
                // The axis with the larger relative change drives, and the other offset is
                // recomputed from it. Example: size 100 x 50 with offsets 20 and 5 gives ratios
                // 0.2 and 0.1. X wins, so offsetY becomes 50 * 0.2 = 10, or -10 for TopRight and
                // BottomLeft.
                if (Math.Abs(verticalComparison) >= Math.Abs(horizontalComparison))
                    {
                        offsetY = sizeable.Size.Height * verticalComparison * maintainAspectMult;

                    }
                    else
                    {
                        offsetX = sizeable.Size.Width * horizontalComparison * maintainAspectMult;
                    }
                }

                // Rotating by the negated total rotation turns a screen-space drag into movement
                // along the entity's own axes.
                intersectPoint = MathsHelper.TransformedPoint(new System.Drawing.PointF(offsetX, offsetY), rotater, 1f);

            switch (hitSquare.Location)
            {
                // Y moves by the converted drag d and Height changes by -d, so the bottom edge Y +
                // Height stays where it was, whatever value ToInch returns.
                case HitSquare.eLocation.Top:

                    if (this is IHasSize)
                        {
                            var sizeable = (IHasSize)this;
                            transformable.Transform.AddY(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                               sizeable.Size.AddHeight(TransformComponent.ToInch((float)-intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                            
                        }
        
                  

                    break;
                // Right and Bottom only change size, because the origin sits at the top-left and
                // the opposite edge is already fixed.
                case HitSquare.eLocation.Right:

                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                    }

                  
                    break;
                case HitSquare.eLocation.Bottom:

                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;

                        sizeable.Size.AddHeight(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                    }
                    break;
                // Mirrors Top on the X axis: X + Width is preserved.
                case HitSquare.eLocation.Left:

                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                        transformable.Transform.AddX(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));

                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)-intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                    }

                 
                    break;
                // Combines the Left and Top updates, keeping the bottom-right corner fixed.
                case HitSquare.eLocation.TopLeft:

                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                        transformable.Transform.AddX(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)-intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        transformable.Transform.AddY(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddHeight(TransformComponent.ToInch((float)-intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                    }


                   

                    break;
                // Grows width directly and shifts Y with an opposite height change, keeping the
                // bottom-left corner fixed.
                case HitSquare.eLocation.TopRight:
                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                        var intersectX = TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale) ;
                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        transformable.Transform.AddY(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddHeight(TransformComponent.ToInch((float)-intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                    }

                 
                    break;
                // Only resizes, so X and Y stay untouched and the top-left corner is fixed.
                case HitSquare.eLocation.BottomRight:
                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                     
                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddHeight(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                    }

                   

                    break;
                // Shifts X with an opposite width change and grows height, keeping the top-right
                // corner fixed.
                case HitSquare.eLocation.BottomLeft:
                    if (this is IHasSize)
                    {
                        var sizeable = (IHasSize)this;
                        transformable.Transform.AddX(TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddWidth(TransformComponent.ToInch((float)-intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                        sizeable.Size.AddHeight(TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIX * renderer.RenderScale));
                    }

                    break;
                default:
                    break;
            }
            OnSizeChanged();
        }

        /// <summary>
        /// Hook called at the end of every SizeEntity call so derived entities can react to the new
        /// size. Does nothing here.
        /// </summary>
        public virtual void OnSizeChanged()
        {

        }
        /// <summary>
        /// Moves the <see cref="Entity"/> by an offset corrected by its parent transforms
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public void Move(float offsetX, float offsetY, IRenderer renderer)
        {
            // Entities without IHasTransform are ignored without any error.
            if (this is IHasTransform)
            {
                var transformable = (IHasTransform)this;
                var transform = Garrora.Printing.Shared.Components.TransformComponent.ResolveTranform(transformable);
                //if the transform from is not us we need to correct the rotation.

                if (transform.TransformFrom != this)
                {
                    // When the resolved transform comes from another entity, the screen offset is
                    // rotated by the negated inherited rotation so the entity moves with the mouse
                    // on screen. X is converted with DPIX and Y with DPIY, each multiplied by
                    // RenderScale.
                    var rotate = -transform.RotationStack.Sum(o => o.Rotation);
                    var intersectPoint = MathsHelper.TransformedPoint(new System.Drawing.PointF(offsetX, offsetY), rotate, 1f);
                    transformable.Transform.AddX(Garrora.Printing.Shared.Components.TransformComponent.ToInch((float)intersectPoint.X, renderer.DPIX * renderer.RenderScale));
                    transformable.Transform.AddY(Garrora.Printing.Shared.Components.TransformComponent.ToInch((float)intersectPoint.Y, renderer.DPIY * renderer.RenderScale));
                }
                else
                {
                    // Without an inherited rotation, the pixel offsets are converted straight to
                    // inches.
                    transformable.Transform.AddX(Garrora.Printing.Shared.Components.TransformComponent.ToInch(offsetX, renderer.DPIX * renderer.RenderScale));
                    transformable.Transform.AddY(Garrora.Printing.Shared.Components.TransformComponent.ToInch(offsetY, renderer.DPIY * renderer.RenderScale));
                }
                MakeDirty();
            }
        }

        /// <summary>
        /// Takes offsets that are already in inches and adds them to X and Y as given, without
        /// consulting the renderer's DPI or scale.
        /// </summary>
        public void Move_Inch(float offsetX, float offsetY, IRenderer renderer)
        {
            if (this is IHasTransform)
            {
                var transformable = (IHasTransform)this;
                var transform = Garrora.Printing.Shared.Components.TransformComponent.ResolveTranform(transformable);

                if (transform.TransformFrom != this)
                {
                    var rotate = -transform.RotationStack.Sum(o => o.Rotation);
                    var intersectPoint = MathsHelper.TransformedPoint(new System.Drawing.PointF(offsetX, offsetY), rotate, 1f);
                    transformable.Transform.AddX(offsetX);
                    transformable.Transform.AddY(offsetY);
                }
                else
                {
                    transformable.Transform.AddX(offsetX);
                    transformable.Transform.AddY(offsetY);
                }
                MakeDirty();
            }
        }

        /// <summary>
        /// Assigns X and Y directly. Under UseParent the values are relative to the inherited
        /// position, not absolute page coordinates.
        /// </summary>
        public void Set(float x, float y, IRenderer renderer)
        {
            if (this is IHasTransform)
            {
                var transformable = (IHasTransform)this;
                var transform = Garrora.Printing.Shared.Components.TransformComponent.ResolveTranform(transformable);

                transformable.Transform.X = x;
                transformable.Transform.Y = y;
                MakeDirty();
            }
        }

        /// <summary>
        /// Works only one level deep: grandchildren keep their current IsDirty value.
        /// </summary>
        private void MakeDirty()
        {
            IsDirty = true;
            foreach (Entity e in Children)
            {
                e.IsDirty = true;
            }
        }
        /// <summary>
        /// Makes an entity a child of another and corrects transforms so the translation useage is correct
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="parent"></param>
        public static void MakeChild(Entity entity, Entity parent)
        {
            //Remove our child from its old parent
            if (entity.Parent != null)
            {
                // The old parent drops the entity, and the following Add points Parent at the new
                // one.
                entity.Parent.Remove(entity);
            }

            //Add our child to the parent
            parent.Add(entity);

            //Correct transforms in newly appointed parent so that 
            if (entity is IHasTransform)
            {
                var hasTransForm = (IHasTransform)entity;
                // Under a RootEntity the entity keeps its own absolute coordinates. Under any
                // other parent it inherits offsets from the chain.
                hasTransForm.Transform.TranslationUseage = parent is RootEntity ? eTransformUseage.UseSelf : eTransformUseage.UseParent;

                //if the transform is set to use its parent we need to neutralise its position.
                //not used for root transforms
                if (hasTransForm.Transform.TranslationUseage == eTransformUseage.UseParent)
                {
                    // Subtracts the new parent chain's summed offsets from the current X and Y.
                    // Example: X = 5 under a chain summing to 2 becomes X = 3. A parent without
                    // IHasTransform resets the position to 0, 0.
                    float x = 0;
                    float y = 0;
                    if (parent is IHasTransform)
                    {
                        var transforms = parent.ResolveTransform();
                        x = hasTransForm.Transform.X - transforms.Sum(o => o.X);
                        y = hasTransForm.Transform.Y - transforms.Sum(o => o.Y);

                    }
                    hasTransForm.Transform.X = x;
                    hasTransForm.Transform.Y = y;
                }
            }
        }
        /// <summary>
        /// Makes an entity a child of another and corrects transforms so the translation useage is correct
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="parent"></param>
        public static void MakeChild(Entity entity, Entity parent, int insertIndex)
        {
            //Remove our child from its old parent
            if (entity.Parent != null)
            {
                // Unlike the Insert method, List.Insert throws ArgumentOutOfRangeException for an
                // index below 0 or above Count. That throw happens after the entity has already
                // been removed from its old parent.
                entity.Parent.Remove(entity);
            }

            //Add our child to the parent
            parent.Children.Insert(insertIndex, entity);
            // Parent is assigned by hand because the list is used directly instead of Add.
            entity.Parent = parent;

            //Correct transforms in newly appointed parent so that 
            if (entity is IHasTransform)
            {
                var hasTransForm = (IHasTransform)entity;
                hasTransForm.Transform.TranslationUseage = parent is RootEntity ? eTransformUseage.UseSelf : eTransformUseage.UseParent;

                //if the transform is set to use its parent we need to neutralise its position.
                //not used for root transforms
                if (hasTransForm.Transform.TranslationUseage == eTransformUseage.UseParent)
                {
                    // Same offset neutralisation as the two-argument overload.
                    float x = 0;
                    float y = 0;
                    if (parent is IHasTransform)
                    {
                        var transforms = parent.ResolveTransform();
                        x = hasTransForm.Transform.X - transforms.Sum(o => o.X);
                        y = hasTransForm.Transform.Y - transforms.Sum(o => o.Y);

                    }
                    hasTransForm.Transform.X = x;
                    hasTransForm.Transform.Y = y;
                }
            }
        }

        /// <summary>
        /// Clones all entites
        /// </summary>
        /// <param name="rootItem"></param>
        /// <returns></returns>
        public static Entity CloneDeep(Entity rootItem)
        {
            // ugly recussive clone method.

            //clone the top layer
            var Root = (Entity)rootItem.Clone();
            //now clone all its children
            foreach (var item in rootItem.Children)
            {
                //CloneEntity will recussively clone all childrenss
                CloneEntity(item, Root);
            }
            // The result is the top of a fresh tree. Every descendant was cloned separately and
            // linked with Add, while the top copy's own Parent is whatever Clone produced.
            return Root;
        }

        /// <summary>
        /// Clones one node, attaches it under the already-cloned parent, then recurses. Each copy's
        /// Parent therefore points into the new tree rather than the source tree.
        /// </summary>
        private static void CloneEntity(Entity current, Entity parent)
        {
            var newItem = (Entity)current.Clone();
            parent.Add(newItem);
            foreach (var item in current.Children)
            {
                CloneEntity(item, newItem);
            }
        }

        /// <summary>
        /// Resolves all <see cref="TransformComponent"/> this entity is in.
        /// </summary>
        /// <returns></returns>
        public Stack<TransformComponent> ResolveTransform()
        {
            // IsDirty is set just before the check, so each call rebuilds the stack and refreshes
            // StoredX, StoredY and StoredRotation.
            Stack<TransformComponent> retStack = new Stack<TransformComponent>();
            IsDirty = true;
            if (IsDirty)
            {
        
                if (this is IHasTransform)
                {
                    var this_ = (IHasTransform)this;
                    retStack.Push(this_.Transform);
                    // Ancestors are added only under UseParent. The walk stops at a parent that is
                    // not IHasTransform, including null, and it includes the first UseSelf
                    // ancestor before stopping.
                    if (this_.Transform.TranslationUseage == eTransformUseage.UseParent)
                    {
                        Entity Pointer = Parent;
                        while ((Pointer != null || Pointer is RootEntity) && Pointer is IHasTransform)
                        {
                            retStack.Push(((IHasTransform)Pointer).Transform);

                            if (((IHasTransform)Pointer).Transform.TranslationUseage == eTransformUseage.UseSelf) break;
                            Pointer = Pointer.Parent;
                        }
                    }
                }
                // Example: own X = 1 under UseParent, with a UseSelf parent at X = 2, gives a
                // stack of both transforms and StoredX = 3. An entity without IHasTransform gets
                // an empty stack and zeros.
                StoredX = retStack.Sum(o => o.X);
                StoredY = retStack.Sum(o => o.Y);
                StoredRotation = retStack.Sum(o => o.Rotation);
                IsDirty = false;
            }
            else
            {
                retStack.Push(new TransformComponent { X = StoredX, Y = StoredY, Rotation = StoredRotation });
            }
            return retStack;
        }

        /// <summary>
        /// Resolves the rotation point of the control
        /// </summary>
        /// <returns></returns>
        public IRenderable ResolveRotator()
        {

            // Climbs from the parent to the first transform-bearing ancestor that uses UseSelf and
            // returns it as the pivot owner, or null if it is not IRenderable. If the chain breaks
            // first, or this entity has no transform, the entity itself is returned, again null
            // when it is not IRenderable.
            if (this is IHasTransform)
            {
                var this_ = (IHasTransform)this;
                Entity Pointer = Parent;
                while ((Pointer != null || Pointer is RootEntity) && Pointer is IHasTransform)
                {
                    if (((IHasTransform)Pointer).Transform.TranslationUseage == eTransformUseage.UseSelf) return Pointer as IRenderable;
                    Pointer = Pointer.Parent;
                }
            }
            return this as IRenderable;
        }

        /// <summary>
        /// Base version returns the shared default style; derived entities may override it.
        /// </summary>
        public virtual StyleComponent ResolveStyle()
        {
            return StyleComponent.DEFAULT_STYLE;
        }

        /// <summary>
        /// Instance event raised by the ClassName setter with a newly created default style. Only
        /// subscribers of this particular entity receive it.
        /// </summary>
        public event PutStyleIntoDocumentHandler OnPutStyleIntoDocument;
        protected StyleComponent RequestStyle(string Class)
        {
            // Goes through the static OnRequestStyleFromDocument event. With several handlers
            // attached, the return value of the last one invoked is used.
            if (OnRequestStyleFromDocument != null)
                return OnRequestStyleFromDocument(Class);
            else
                return StyleComponent.DEFAULT_STYLE;
        }

        public bool CanEdit()
        {
            // Returns false if this entity, or any ancestor the walk reaches, is hidden or locked.
            // The walk ends at null or right after stepping onto a PageEntity.
            if (Visible == false || Locked == true) return false;
            var check = Parent;
            while (check != null)
            {
                if (check.Visible == false || check.Locked == true) return false;
                check = check.Parent;
                if (check is PageEntity) break;
            }
            return true;

        }

        public bool CanView()
        {
            // Same walk as CanEdit, but only Visible is checked, so a locked entity can still be
            // viewed.
            if (Visible == false) return false;
            var check = Parent;
            while (check != null)
            {
                if (check.Visible == false) return false;
                check = check.Parent;

                if (check is PageEntity) break;
            }
            return true;

        }

        /// <summary>
        /// Static, so one handler serves every entity. When none is attached, RequestStyle falls
        /// back to DEFAULT_STYLE.
        /// </summary>
        public static event RequestStyleFromDocumentHandler OnRequestStyleFromDocument;

        /// <summary>
        /// Base version reports just this entity's ClassName, which may be null.
        /// </summary>
        public virtual List<string> GetUnusedStyleNames()
        {
            return new List<string>() { ClassName };
        }

        /// <summary>
        /// Of the properties in this file, only PageVisibility raises this event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    }




}
