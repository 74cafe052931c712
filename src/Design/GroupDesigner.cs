/*
 * Design-time designer for a Group element. It offers verbs to ungroup the group and to apply its
 * transformation, each inside a designer transaction. Any change that moves, resizes or transforms
 * the group raises changing and changed notifications for the group and for every element nested
 * in it, found through RecursiveElementIterator, so change tracking sees the children move too.
 * Location and Size are shadowed onto the designer and hidden from serialization, so edits go
 * through these setters.
 */
namespace TorraNor.Drawing.Design {
    using System.Drawing ;
    using Cd = System.ComponentModel.Design ;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.ComponentModel.Design;

    public class GroupDesigner : ElementDesigner {
        
        private DesignerVerbCollection verbs;

        public GroupDesigner() {
            this.verbs = new DesignerVerbCollection(new DesignerVerb[]{
                new DesignerVerb("UnGroup", new EventHandler(this.VerbUnGroup)),
                new DesignerVerb("Apply Transformation", new EventHandler(this.VerbApplyTransformation))
            });
        }
        
        private Group Group {
            get {
                return (Group)this.Component;
            }
        }

        /// <summary>
        /// The same verb collection built in the constructor is returned on each call.
        /// </summary>
        public override DesignerVerbCollection Verbs {
            get {
                return verbs;
            }
        }

        /// <summary>
        /// Makes the group's child elements associated components of the group.
        /// </summary>
        public override ICollection AssociatedComponents {
            get {
                return Group.Elements ;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Vector Location {
            get {
                return Group.Location ;
            }
            set {
                if (this.Group.Location == value)
                    return ;
                // The notifications for each nested element surround the assignment, because
                // moving the group changes where its children end up.
                ChangingElements();
                this.Group.Location = value ;
                ChangedElements();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FSize Size {
            get {
                return this.Group.Size; 
            }
            set {
                if (this.Group.Size == value)
                    return ;
                ChangingElements();
                this.Group.Size = value ;
                ChangedElements();
            }
        }

        internal override System.Drawing.RectangleF RelativeBounds { 
            get {
                return this.Group.GetRelativeBounds(RootPicture) ;
            }
            // Returns early when the bounds are unchanged. Otherwise it reads the transformation
            // before the change and compares it with the group afterward, raising a named change
            // only for Scaling, Shearing, Rotation or Offset when that part differs.
            set {
                Composite parent = RootPicture ;
                RectangleF oldRb = this.Group.GetRelativeBounds(parent) ;
                if (value == oldRb)
                    return ;
                Transformation oldTx = Group.Transformation ;
                TransformationReference oldTxr = Group.TransformationReference ;
                RaiseComponentChanging();
                ChangingElements();
                this.Group.SetRelativeBounds(value, parent);
                ChangedElements();
                if (oldTx.Scaling != this.Group.Scaling)
                    RaiseComponentChanged("Scaling") ;
                if (oldTx.Shearing != this.Group.Shearing)
                    RaiseComponentChanged("Shearing") ;
                if (oldTx.Rotation != this.Group.Rotation)
                    RaiseComponentChanged("Rotation") ;
                if (oldTx.Offset != this.Group.Offset)
                    RaiseComponentChanged("Offset") ;
            }
        }

        /// <summary>
        /// With an absolute transformation reference, delta is mapped through the inverse group
        /// matrix before it is added to Location; otherwise delta is added as given.
        /// </summary>
        internal override void ChangeTransformedLocation(Vector delta) {
            RaiseComponentChanging();
            ChangingElements();
            Group g = Group;
            if (g.IsTransformed) { 
                if (g.TransformationReference.Type == TransformationReferenceType.Absolute) {
                    FMatrix m = g.Matrix ;
                    m = m.Inverse ;
                    delta = m.TransformVector(delta);
                }
            }
            Group.Location += delta;
            ChangedElements();
        }

        private void ChangingElements() {
            foreach (Element e in new RecursiveElementIterator(Group.Elements))
                RaiseComponentChanging(e);
        }

        private void ChangedElements() {
            foreach (Element e in new RecursiveElementIterator(Group.Elements))
                RaiseComponentChanged(e);
        }

        /// <summary>
        /// Replaces the Location and Size descriptors with ones bound to GroupDesigner, so property
        /// edits run the designer setters above and their element notifications. Both are marked
        /// hidden for serialization.
        /// </summary>
        protected override void PreFilterProperties(IDictionary properties) {
            base.PreFilterProperties (properties);
            Type t = typeof(GroupDesigner);
            properties["Location"] = TypeDescriptor.CreateProperty(t,
                (PropertyDescriptor)properties["Location"],
                DesignerSerializationVisibilityAttribute.Hidden) ;
            properties["Size"] = TypeDescriptor.CreateProperty(t,
                (PropertyDescriptor)properties["Size"],
                DesignerSerializationVisibilityAttribute.Hidden) ;
        }

        /// <summary>
        /// The children are copied before ungrouping, so they can be selected after the group
        /// component is destroyed. The transaction lets the step be committed or undone as a unit.
        /// </summary>
        private void VerbUnGroup(object sender, EventArgs e) {
            using (DesignerTransaction t = this.CreateTransaction("UnGroup")) {
                ArrayList selectedElements = new ArrayList() ;
                selectedElements.AddRange(this.Group.Elements) ;
                ISelectionService ss = SelectionService ;
                UnGroup();
                ss.SetSelectedComponents(selectedElements, SelectionTypes.Replace) ;
                t.Commit() ;
            }
        }

        /// <summary>
        /// The order matters: the transformation is applied first, then changes to both the group's
        /// and the parent's Elements are announced around Group.UnGroup, and only then is the group
        /// component destroyed.
        /// </summary>
        internal void UnGroup() {
            ApplyTransformation();
            Composite parent = this.Group.Parent ;
            RaiseComponentChanging("Elements") ;
            RaiseComponentChanging(parent, "Elements") ;
            this.Group.UnGroup();
            RaiseComponentChanged("Elements");
            RaiseComponentChanged(parent, "Elements");
            this.DesignerHost.DestroyComponent(this.Group);
        }

        private void VerbApplyTransformation(object sender, EventArgs e) {
            // Does nothing for an untransformed group, so no empty transaction is created.
            if (!this.Group.IsTransformed)
                return ;
            using (DesignerTransaction t = CreateTransaction("Apply Transformation")) {
                ApplyTransformation();
                t.Commit() ;
            }
        }

        /// <summary>
        /// The flags are read from the transformation captured before Group.ApplyTransformation,
        /// and a change is raised for each property the transformation touched.
        /// </summary>
        internal void ApplyTransformation() {
            Transformation tr = Group.Transformation ;
            if (tr.IsIdentity)
                return ;
            RaiseComponentChanging();
            ChangingElements();
            Group.ApplyTransformation();
            ChangedElements();
            if (tr.IsRotated)
                RaiseComponentChanged("Rotation");
            if (tr.IsScaled)
                RaiseComponentChanged("Scaling");
            if (tr.IsSheared)
                RaiseComponentChanged("Shearing");
            if (tr.IsTranslated)
                RaiseComponentChanged("Offset");
        }

        /// <summary>
        /// Destroys every child component. It iterates over a copy, so destroying children cannot
        /// disturb an enumeration over Group.Elements itself.
        /// </summary>
        internal void ComponentRemoving() {
            ArrayList elements = new ArrayList(Group.Elements.Count) ;
            elements.AddRange(Group.Elements) ;
            Cd.IDesignerHost dh = DesignerHost ;
            foreach (Element child in elements)
                dh.DestroyComponent(child);
        }
    }
}
