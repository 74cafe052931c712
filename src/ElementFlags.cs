/*
 * Holds an element's redraw state in one 32-bit word: pending work for itself and its children, a
 * disable bit for each kind of work, erase requests, and standing attributes such as enabled,
 * shareable and closed. Change events enter through LeafChanged or CompositeChanged, which add the
 * pending bits and tell the caller what to propagate upward and whether to queue the element.
 * During the prepare-draw and draw phases the Combine methods merge a parent's forcing and
 * disabling bits into the element's effective bits without storing them. The Clear methods then
 * remove the work that was handled. The layout puts each five-bit group at a fixed distance (5,
 * 10, 15) from the action bits, so one shift moves a whole group onto them.
 */
namespace TorraNor.Drawing {
    /// <summary>
    /// This is a mutable struct: the Changed, Clear and setter members rewrite the flags field in
    /// place, so they must be called on the stored value and not on a copy, or the change is lost.
    /// </summary>
    internal struct ElementFlags : System.IFormattable {
        /// <summary>
        /// Bits 0-4 are own actions, 5-9 their disables, 10-14 child actions and 15-19 child
        /// disables, followed by erase and state bits up to bit 31. All 32 bits of the uint are
        /// used, so a new distinct flag cannot be added without freeing a bit.
        /// </summary>
        [System.FlagsAttribute()]
        private enum Flags : uint {
            Empty = 0,
            HitPath = 1,
            PixelBounds = HitPath << 1,
            ParentPixelBounds = PixelBounds << 1,
            Prune = ParentPixelBounds << 1,
            Draw = Prune << 1,
            DisableHitPath = Draw << 1,
            DisablePixelBounds = DisableHitPath << 1,
            DisableParentPixelBounds = DisablePixelBounds << 1,
            DisablePrune = DisableParentPixelBounds << 1,
            DisableDraw = DisablePrune << 1,
            ChildHitPath = DisableDraw << 1,
            ChildPixelBounds = ChildHitPath << 1,
            ChildParentPixelBounds = ChildPixelBounds << 1,
            ChildPrune = ChildParentPixelBounds << 1,
            ChildDraw = ChildPrune << 1,
            ChildDisableHitPath = ChildDraw << 1,
            ChildDisablePixelBounds = ChildDisableHitPath << 1,
            ChildDisableParentPixelBounds = ChildDisablePixelBounds << 1,
            ChildDisablePrune = ChildDisableParentPixelBounds << 1,
            ChildDisableDraw = ChildDisablePrune << 1,
            /// <summary>
            /// Erase asks for one element to be erased and EraseAll for a whole subtree;
            /// CombineLeafPrepareDraw turns a parent's EraseAll into a leaf's Erase.
            /// </summary>
            Erase = ChildDisableDraw << 1,
            EraseAll = Erase << 1,
            /// <summary>
            /// DisableErase sits one bit above EraseAll and two above Erase, and
            /// ShiftLeafDisableErase and ShiftCompositeDisableErase depend on exactly those
            /// distances.
            /// </summary>
            DisableErase = EraseAll << 1,
            /// <summary>
            /// DisableFutureErase lets one pending erase through: ClearPrepareDrawFlags turns it
            /// into DisableErase once that pass has been cleared.
            /// </summary>
            DisableFutureErase = DisableErase << 1,
            InternalBounds = DisableFutureErase << 1,
            InPrepareDrawList = InternalBounds << 1,
            Enabled = InPrepareDrawList << 1,
            InDisplayUpdateList = Enabled << 1,
            Shareable = InDisplayUpdateList << 1,
            Closed = Shareable << 1,
            Filled = Closed << 1,
            Edged = Filled << 1,
            
            /// <summary>
            /// These aliases share bits with Filled, Edged and Closed, so PictureInitializing and
            /// Filled, AlwaysScaleOnPageChange and Edged, and EraseRectangle and Closed always read
            /// and write together.
            /// </summary>
            PictureInitializing = Filled,
            AlwaysScaleOnPageChange = Edged,
            
            EraseRectangle = Closed,
            
            /// <summary>
            /// Each group is one five-bit block; the Disable, Child and ChildDisable blocks line up
            /// with Actions after a right shift of 5, 10 or 15.
            /// </summary>
            Actions = HitPath | PixelBounds | ParentPixelBounds | Prune | Draw,
            DisableActions = DisableHitPath | DisablePixelBounds | DisableParentPixelBounds | DisablePrune | DisableDraw,
            ChildActions = ChildHitPath | ChildPixelBounds | ChildParentPixelBounds | ChildPrune | ChildDraw,
            ChildDisableActions = ChildDisableHitPath | ChildDisablePixelBounds | ChildDisableParentPixelBounds | ChildDisablePrune | ChildDisableDraw,
            EraseActions = Erase | EraseAll,
            
            /// <summary>
            /// The work is split between the two phases: prepare-draw covers hit path, pixel bounds
            /// and erase, and draw covers parent pixel bounds, prune and draw.
            /// </summary>
            PrepareDrawActions = HitPath | PixelBounds | EraseActions,
            DrawActions = ParentPixelBounds | Prune | Draw,
            /// <summary>
            /// Tested by the PrepareDrawAll property: any of the child hit-path or child
            /// pixel-bound requests, or a subtree erase.
            /// </summary>
            PrepareDrawAll = ChildHitPath | ChildPixelBounds | EraseAll,
            
            /// <summary>
            /// A composite copies these bits from its parent in both composite Combine methods, so
            /// the parent's child forcing, child disabling, erase requests and DisableErase carry
            /// into the composite's own result.
            /// </summary>
            InheritedFlags = ChildActions | ChildDisableActions | EraseActions | DisableErase,
            
            /// <summary>
            /// A leaf drops all of its prepare-draw work at once, together with DisableFutureErase
            /// and its prepare-list membership.
            /// </summary>
            PrepareDrawClearedFlags = PrepareDrawActions | DisableFutureErase | InPrepareDrawList,
            DrawClearedFlags = DrawActions,
            
            /// <summary>
            /// The composite set keeps PixelBounds for the draw clear but adds ChildHitPath;
            /// ChildPixelBounds and the other child requests go with CompositeDrawClearedFlags.
            /// </summary>
            CompositePrepareDrawClearedFlags = HitPath | ChildHitPath | EraseActions | DisableFutureErase | InPrepareDrawList,
            CompositeDrawClearedFlags = PixelBounds | DrawActions | ChildPixelBounds | ChildParentPixelBounds | ChildPrune | ChildDraw | InDisplayUpdateList,
            
            /// <summary>
            /// These bits hold per-pass work and list membership; CloneFlags takes them from the
            /// base defaults instead of from the element being cloned.
            /// </summary>
            TemporaryFlags = Actions | ChildActions | EraseActions | DisableFutureErase | InternalBounds | InPrepareDrawList | InDisplayUpdateList,
            
            /// <summary>
            /// CompositeChanged ORs this in directly without going through UpdateEventFlags, so
            /// disable bits do not filter it.
            /// </summary>
            PictureInvalidated = Prune | Draw | ChildPrune | ChildDraw,
            
            /// <summary>
            /// The composite form asks for EraseAll instead of Erase so that the erase covers the
            /// whole subtree.
            /// </summary>
            DisplayChanged = Prune | Draw | Erase,
            CompositeDisplayChanged = Prune | Draw | EraseAll,
            ChildDisplayChanged = DisplayChanged,
            
            /// <summary>
            /// A leaf shape change redoes every own action except ParentPixelBounds. The composite
            /// form drops its own Prune but forces all five child actions, and a change reported by
            /// a child adds only ChildParentPixelBounds.
            /// </summary>
            ShapeChanged = HitPath | PixelBounds | Prune | Draw | Erase | InternalBounds,
            CompositeShapeChanged = HitPath | PixelBounds | Draw | ChildActions | EraseAll | InternalBounds,
            ChildShapeChanged = HitPath | PixelBounds | Draw | ChildParentPixelBounds | Erase | InternalBounds,
            
            /// <summary>
            /// Showing an element requests the same work as a leaf shape change, except
            /// InternalBounds.
            /// </summary>
            VisibleOn = HitPath | PixelBounds | Prune | Draw | Erase,
            CompositeVisibleOn = HitPath | PixelBounds | Draw | ChildActions | EraseAll,
            
            /// <summary>
            /// Hiding sets every own disable, one Erase, and DisableFutureErase, which makes that
            /// Erase the last one until VisibleOn clears the erase suppression.
            /// </summary>
            VisibleOff = DisableActions | Erase | DisableFutureErase,
            CompositeVisibleOff = DisableActions | ChildDisableActions | EraseAll | DisableFutureErase,
            
            /// <summary>
            /// Enabling only requests a new hit path; the composite form also requests child hit
            /// paths.
            /// </summary>
            EnabledOn = HitPath,
            CompositeEnabledOn = HitPath | ChildHitPath,
            ChildEnabledOn = EnabledOn,

            EnabledOff = DisableHitPath,
            CompositeEnabledOff = DisableHitPath | ChildDisableHitPath,
            
            /// <summary>
            /// Sharing disables hit path, pixel bounds, parent pixel bounds, prune and erase but
            /// leaves Draw enabled; the composite form also disables those four actions for
            /// children.
            /// </summary>
            ShareableOn = DisableHitPath | DisablePixelBounds | DisableParentPixelBounds | DisablePrune | DisableErase | Shareable,
            CompositeShareableOn = ShareableOn | ChildDisableHitPath | ChildDisablePixelBounds | ChildDisableParentPixelBounds | ChildDisablePrune,
            
            /// <summary>
            /// Both defaults start with a full pending shape change and Enabled set, so a new
            /// element is fully computed on its first pass.
            /// </summary>
            Default = ShapeChanged | Enabled,
            DefaultComposite = CompositeShapeChanged | Enabled
        }
        
        /// <summary>
        /// These are the distances from each disable or child block down to the matching action
        /// bits, and they must match the enum layout.
        /// </summary>
        private const int DisableShift = 5;
        private const int ChildShift = 10;
        private const int ChildDisableShift = 15;
        
        public static readonly ElementFlags Default = new ElementFlags(Flags.Default);
        public static readonly ElementFlags DefaultComposite = new ElementFlags(Flags.DefaultComposite);
        public static readonly ElementFlags Empty = new ElementFlags(Flags.Empty);
        /// <summary>
        /// Passed as parentFlags to a prepare-draw Combine, this value suppresses the element's
        /// Erase, and for composites also EraseAll, through the disable-erase shifts.
        /// </summary>
        internal static readonly ElementFlags DisableErase = new ElementFlags(Flags.DisableErase);
        /// <summary>
        /// Passed as parentFlags to a Combine method, this value forces Prune and Draw on the
        /// element, because ChildPrune and ChildDraw shift down by ChildShift onto them.
        /// </summary>
        internal static readonly ElementFlags ForcePruneDraw = new ElementFlags(Flags.ChildPrune | Flags.ChildDraw);

        /// <summary>
        /// This field is the only state; every property and method reads or rewrites this word.
        /// </summary>
        private Flags flags;

        /// <summary>
        /// Moves this element's own disable block onto the action bits, so DisableDraw (bit 9)
        /// becomes Draw (bit 4) and can then be cleared with &amp; ~.
        /// </summary>
        private static Flags ShiftDisable(Flags f) { return (Flags)((uint)(f & Flags.DisableActions) >> DisableShift); }
        /// <summary>
        /// The parent's child actions become leaf actions, and EraseAll (bit 21) drops one bit to
        /// Erase (bit 20) because a leaf has no subtree to erase.
        /// </summary>
        private static Flags ShiftLeafParentForcePrepareDraw(Flags f) { return (Flags)(((uint)(f & Flags.ChildActions) >> ChildShift) | ((uint)(f & Flags.EraseAll) >> 1)); }
        /// <summary>
        /// Leaf draw and both composite merges use only the child-to-action shift; only leaf
        /// prepare-draw also maps EraseAll.
        /// </summary>
        private static Flags ShiftLeafParentForceDraw(Flags f) { return (Flags)((uint)(f & Flags.ChildActions) >> ChildShift); }
        private static Flags ShiftCompositeParentForce(Flags f) { return (Flags)((uint)(f & Flags.ChildActions) >> ChildShift); }
        
        /// <summary>
        /// Moves the parent's child-disable block onto the action bits, so ChildDisablePrune (bit
        /// 18) becomes Prune (bit 3).
        /// </summary>
        private static Flags ShiftParentDisable(Flags f) { return (Flags)((uint)(f & Flags.ChildDisableActions) >> ChildDisableShift); }
        /// <summary>
        /// DisableErase (bit 22) shifted right by two lands on Erase (bit 20); EraseAll is left
        /// alone.
        /// </summary>
        private static Flags ShiftLeafDisableErase(Flags f) { return (Flags)((uint)(f & Flags.DisableErase) >> 2); }
        /// <summary>
        /// From DisableErase this builds both EraseAll (shift by one) and Erase (shift by two), or
        /// zero when DisableErase is clear.
        /// </summary>
        private static Flags ShiftCompositeDisableErase(Flags f) { 
            var disableErase = (uint)(f & Flags.DisableErase);
            return (Flags)((disableErase >> 1) | (disableErase >> 2));
        }
        
        /// <summary>
        /// True when at least one bit of mask is set, whereas AllSet needs every bit; the group
        /// getters use this.
        /// </summary>
        private static bool AnySet(Flags f, Flags mask) { return ((f & mask) != 0); }
        
        private ElementFlags(Flags flags) { this.flags = flags; }
        
        //-----
        // CloneFlags
        //-----
        
        public ElementFlags CloneLeafFlags() { return CloneFlags(Default); }
        /// <summary>
        /// Leaf and composite clones differ only in which default supplies the pending work.
        /// </summary>
        public ElementFlags CloneCompositeFlags() { return CloneFlags(DefaultComposite); }
        /// <summary>
        /// Keeps the element's standing settings: all own and child disables, DisableErase,
        /// Enabled, Shareable, Closed, Filled and Edged, and with them the aliases. All temporary
        /// work and list bits come from baseFlags, so the clone starts with a pending shape change,
        /// belongs to no list and has no DisableFutureErase.
        /// </summary>
        private ElementFlags CloneFlags(ElementFlags baseFlags) { return new ElementFlags((flags & (Flags.DisableHitPath | Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw | Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw | Flags.DisableErase | Flags.Enabled | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged)) | (baseFlags.flags & Flags.TemporaryFlags)); }
        
        //-----
        // Events from Caller
        //-----
        
        public bool InternalBounds { get { return AllSet(Flags.InternalBounds); } set { SetFlags(Flags.InternalBounds, value); } }
        /// <summary>
        /// The setters write the bit directly with no event logic; LeafChanged and CompositeChanged
        /// read these list bits so that an element is not queued twice.
        /// </summary>
        public bool InPrepareDrawList { get { return AllSet(Flags.InPrepareDrawList); } set { SetFlags(Flags.InPrepareDrawList, value); } }
        public bool InDisplayUpdateList  { get { return AllSet(Flags.InDisplayUpdateList); } set { SetFlags(Flags.InDisplayUpdateList, value); } }
        
        /// <summary>
        /// Enabled and Shareable change only through the Changed methods, so they have no setters.
        /// </summary>
        public bool Enabled { get { return AllSet(Flags.Enabled); } }
        /// <summary>
        /// Visibility is stored as DisableDraw: an element is hidden exactly when its draw action
        /// is disabled.
        /// </summary>
        public bool Visible { get { return !AllSet(Flags.DisableDraw); } }
        public bool Shareable { get { return AllSet(Flags.Shareable); } }
        public bool EraseRectangle { get { return AllSet(Flags.EraseRectangle); } set { SetFlags(Flags.EraseRectangle, value); } }
        public bool Closed { get { return AllSet(Flags.Closed); } set { SetFlags(Flags.Closed, value); } }
        public bool Filled { get { return AllSet(Flags.Filled); } set { SetFlags(Flags.Filled, value); } }
        public bool Edged { get { return AllSet(Flags.Edged); } set { SetFlags(Flags.Edged, value); } }
        public bool PictureInitializing { get { return AllSet(Flags.PictureInitializing); } set { SetFlags(Flags.PictureInitializing, value); } }
        public bool AlwaysScaleOnPageChange { get { return AllSet(Flags.AlwaysScaleOnPageChange); } set { SetFlags(Flags.AlwaysScaleOnPageChange, value); } }
        
        //-----
        // Events to Caller
        //-----
        
        public bool PrepareDrawActions { get { return AnySet(flags, Flags.PrepareDrawActions); } }
        /// <summary>
        /// The group getters report whether any bit of their group is pending; the remaining
        /// getters each test a single bit.
        /// </summary>
        public bool PrepareDrawAll { get { return AnySet(flags, Flags.PrepareDrawAll); } }
        public bool EraseActions { get { return AnySet(flags, Flags.EraseActions); } }
        public bool Erase { get { return AllSet(Flags.Erase); } }
        public bool HitPath { get { return AllSet(Flags.HitPath); } }
        public bool PixelBounds { get { return AllSet(Flags.PixelBounds); } }
        public bool DrawActions { get { return AnySet(flags, Flags.DrawActions); } }
        public bool ParentPixelBounds { get { return AllSet(Flags.ParentPixelBounds); } }
        public bool Prune { get { return AllSet(Flags.Prune); } }
        public bool Draw { get { return AllSet(Flags.Draw); } }
        
        //-----
        // Update Event Flags
        //-----
        
        public bool LeafChanged(ChangeType type, out ChangeType propagateType, out bool addToPrepareDrawList)
        {
            // This stays Nothing for ShareableOn, ShareableOff and EnabledOff, which propagate
            // nothing.
            propagateType = ChangeType.Nothing;
            bool changePending;
            
            switch (type) {
                case ChangeType.Display:
                    propagateType = ChangeType.ChildDisplay;
                    // The mask goes through UpdateEventFlags, so actions this element has
                    // disabled, and erase once DisableErase is set, are never requested.
                    changePending = UpdateEventFlags(Flags.DisplayChanged);
                    break;
                
                case ChangeType.Shape:
                    propagateType = ChangeType.ChildShape;
                    changePending = UpdateEventFlags(Flags.ShapeChanged);
                    break;
                
                // A bounds change requests the same work as a shape change; only the propagated
                // type differs.
                case ChangeType.Bounds:
                    propagateType = ChangeType.ChildBounds;
                    changePending = UpdateEventFlags(Flags.ShapeChanged);
                    break;
                
                // Sharing changes only disable and state bits, so nothing is pending and the
                // element is not queued.
                case ChangeType.ShareableOn:
                    ShareableOn();
                    changePending = false;
                    break;
                
                case ChangeType.ShareableOff:
                    ShareableOff();
                    changePending = false;
                    break;
                
                case ChangeType.EnabledOn:
                    propagateType = ChangeType.ChildEnabledOn;
                    changePending = EnabledOn();
                    break;
                
                // Disabling hit testing only adds a disable bit, so nothing is queued and nothing
                // propagates.
                case ChangeType.EnabledOff:
                    changePending = EnabledOff();
                    break;
                
                case ChangeType.VisibleOn:
                    // Both visibility changes propagate as ChildShape.
                    propagateType = ChangeType.ChildShape;
                    changePending = VisibleOn();
                    break;
                
                case ChangeType.VisibleOff:
                    propagateType = ChangeType.ChildShape;
                    changePending = VisibleOff();
                    break;
                
                default:
                    // Child events and PictureInvalidated are handled only by CompositeChanged, so
                    // for a leaf they reach this exception.
                    throw new System.InvalidOperationException("Unknown Element change: " + type);
            }
            
            // The element is queued only for new work, only when it is not already in the list,
            // and never while it is shareable.
            addToPrepareDrawList = changePending && !InPrepareDrawList && !Shareable;
            return changePending;
        }
        
        public bool CompositeChanged(ChangeType type, out ChangeType propagateType, out bool addToPrepareDrawList, out bool addToDisplayUpdateList)
        {
            propagateType = ChangeType.Nothing;
            bool changePending;
            
            switch (type) {
                case ChangeType.PictureInvalidated:
                    // Sets prune and draw for the composite and its children outright, bypassing
                    // the disable filter, and always reports a pending change.
                    flags |= Flags.PictureInvalidated;
                    changePending = true;
                    break;

                case ChangeType.Display:
                    propagateType = ChangeType.ChildDisplay;
                    changePending = UpdateEventFlags(Flags.CompositeDisplayChanged);
                    break;
                
                case ChangeType.Shape:
                    propagateType = ChangeType.ChildShape;
                    changePending = UpdateEventFlags(Flags.CompositeShapeChanged);
                    break;
                
                case ChangeType.Bounds:
                    propagateType = ChangeType.ChildBounds;
                    changePending = UpdateEventFlags(Flags.CompositeShapeChanged);
                    break;
                
                case ChangeType.ShareableOn:
                    CompositeShareableOn();
                    changePending = false;
                    break;
                
                case ChangeType.ShareableOff:
                    CompositeShareableOff();
                    changePending = false;
                    break;
                
                case ChangeType.EnabledOn:
                    propagateType = ChangeType.ChildEnabledOn;
                    changePending = CompositeEnabledOn();
                    break;
                
                case ChangeType.EnabledOff:
                    changePending = CompositeEnabledOff();
                    break;
                
                case ChangeType.VisibleOn:
                    propagateType = ChangeType.ChildShape;
                    changePending = CompositeVisibleOn();
                    break;
                
                case ChangeType.VisibleOff:
                    propagateType = ChangeType.ChildShape;
                    changePending = CompositeVisibleOff();
                    break;
                
                case ChangeType.ChildDisplay:
                    propagateType = ChangeType.ChildDisplay;
                    // A change reported by a child uses the leaf display mask, Erase rather than
                    // EraseAll, and passes ChildDisplay further up.
                    changePending = UpdateEventFlags(Flags.DisplayChanged);
                    break;
                
                case ChangeType.ChildShape:
                    propagateType = ChangeType.ChildShape;
                    // Child shape and bounds changes request ChildParentPixelBounds, not the whole
                    // child action block.
                    changePending = UpdateEventFlags(Flags.ChildShapeChanged);
                    break;
                
                case ChangeType.ChildBounds:
                    propagateType = ChangeType.ChildBounds;
                    changePending = UpdateEventFlags(Flags.ChildShapeChanged);
                    break;
                
                case ChangeType.ChildEnabledOn:
                    propagateType = ChangeType.ChildEnabledOn;
                    // Returns false when HitPath is already pending or DisableHitPath filters it
                    // out, but ChildEnabledOn is propagated in either case.
                    changePending = UpdateEventFlags(Flags.HitPath);
                    break;
                
                default:
                    throw new System.InvalidOperationException("Unknown Element change: " + type);
            }
            
            addToPrepareDrawList = changePending && !InPrepareDrawList && !Shareable;
            // Composites can also join the display update list, which depends only on new work and
            // current membership, not on Shareable.
            addToDisplayUpdateList = changePending && !InDisplayUpdateList;
            return changePending;
        }
        
        private bool EnabledOn()
        {
            // If the element is already enabled, nothing changes and no work is reported.
            if (Enabled)
                return false;
            
            // DisableHitPath is cleared unless hiding or sharing still needs it. Each long list
            // below holds every bit except those the other state sets, so the & removes those bits
            // from mask.
            Flags mask = Flags.DisableHitPath;
            // This list is the complement of VisibleOff and leaves out DisableHitPath, so a hidden
            // element keeps hit testing disabled and mask becomes empty.
            if (!Visible)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | 
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.EraseAll | Flags.DisableErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // This list is the complement of ShareableOn and also leaves out DisableHitPath, so a
            // shareable element stays unhittable.
            if (Shareable)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | 
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // HitPath and Enabled are set even when DisableHitPath stays, and true is returned, so
            // LeafChanged may still queue the element.
            flags = (flags | Flags.HitPath | Flags.Enabled) & ~mask;            
            return true;
        }
        
        private bool CompositeEnabledOn()
        {
            if (Enabled)
                return false;
            
            // Starts from both DisableHitPath and ChildDisableHitPath. The two lists below are the
            // complements of CompositeVisibleOff and CompositeShareableOn, each of which holds
            // both bits, so either state empties mask.
            Flags mask = Flags.CompositeEnabledOff;
            if (!Visible)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | 
                    Flags.Erase | Flags.DisableErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            if (Shareable)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // Also requests ChildHitPath so that the children's hit paths are recomputed.
            flags = (flags | Flags.CompositeEnabledOn | Flags.Enabled) & ~mask;            
            return true;
        }
        
        private bool EnabledOff()
        {
            if (!Enabled)
                return false;
            
            // The list holds every bit except Enabled, so this sets DisableHitPath and clears
            // Enabled. Any pending HitPath stays set but is removed from the effective bits by
            // ShiftDisable in the Combine methods.
            flags = (flags | Flags.DisableHitPath) & 
                (Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                Flags.DisableHitPath | Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged);
            
            // Disabling requests no new work, so this returns false.
            return false;
        }
        
        private bool CompositeEnabledOff()
        {
            if (!Enabled)
                return false;
            
            // Same as EnabledOff, plus ChildDisableHitPath, which ShiftParentDisable turns into a
            // cleared HitPath in each child's combined bits.
            flags = (flags | Flags.CompositeEnabledOff) & 
                (Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                Flags.DisableHitPath | Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged);
            
            return false;
        }
        
        private bool VisibleOn()
        {
            if (Visible)
                return false;
            
            // The starting mask holds every own disable plus both erase-suppression bits, so
            // showing the element lifts everything that hiding and the later clear had set.
            Flags mask = Flags.DisableHitPath | Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw | Flags.DisableErase | Flags.DisableFutureErase;
            // This list is the complement of EnabledOff, so DisableHitPath is kept while the
            // element is disabled.
            if (!Enabled)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw |
                    Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // This list is the complement of ShareableOn, so while shared the disables and
            // DisableErase that sharing needs are kept; DisableDraw and DisableFutureErase are
            // still cleared.
            if (Shareable)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | 
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // Example: a hidden, enabled, unshared leaf clears all five disables, DisableErase and
            // DisableFutureErase, and gains HitPath, PixelBounds, Prune, Draw and Erase.
            flags = (flags | Flags.VisibleOn) & ~mask;            
            return true;
        }
        
        private bool CompositeVisibleOn()
        {
            if (Visible)
                return false;
            
            // Works like VisibleOn with the child disable block added, so the children become
            // drawable again as well.
            Flags mask = Flags.DisableHitPath | Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw | Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw | Flags.DisableErase | Flags.DisableFutureErase;
            // This list is the complement of CompositeEnabledOff and keeps DisableHitPath and
            // ChildDisableHitPath.
            if (!Enabled)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw |
                    Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // This list is the complement of CompositeShareableOn and keeps the four own and four
            // child disables set by sharing, plus DisableErase.
            if (Shareable)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Closed | Flags.Filled | Flags.Edged;
            
            flags = (flags | Flags.CompositeVisibleOn) & ~mask;            
            return true;
        }
        
        private bool VisibleOff()
        {
            if (!Visible)
                return false;
            
            // Sets the bits outright, without the UpdateEventFlags filter. After the next
            // prepare-draw clear, DisableFutureErase becomes DisableErase, so later erase requests
            // are dropped until VisibleOn.
            flags |= Flags.VisibleOff;            
            return true;
        }
        
        private bool CompositeVisibleOff()
        {
            if (!Visible)
                return false;
            
            // Adds the child disable block and EraseAll, so the whole subtree is suppressed and
            // erased once.
            flags |= Flags.CompositeVisibleOff;            
            return true;
        }
        
        private void ShareableOn()
        {
            if (Shareable)
                return;
            
            // Draw stays enabled, so a shared element can still draw while its other actions and
            // erase are off.
            flags |= Flags.ShareableOn;
        }
        
        private void CompositeShareableOn()
        {
            if (Shareable)
                return;
            
            flags |= Flags.CompositeShareableOn;
        }
        
        private void ShareableOff()
        {
            if (!Shareable)
                return;
            
            // Starts from every bit sharing set; the complement of VisibleOff keeps the disables
            // that hiding still needs, and the complement of EnabledOff keeps DisableHitPath while
            // the element is disabled.
            Flags mask = Flags.ShareableOn;
            if (!Visible)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.EraseAll | Flags.DisableErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            if (!Enabled)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw |
                    Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.ChildDisableHitPath | Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            // Shareable and DisableErase appear in both lists, so they are always cleared here,
            // even for a hidden element.
            flags = (flags & ~mask);
        }
        
        private void CompositeShareableOff()
        {
            if (!Shareable)
                return;
            
            // Uses the same scheme with the composite masks, so the child disables that sharing
            // set are kept while hidden, and ChildDisableHitPath is kept while disabled.
            Flags mask = Flags.CompositeShareableOn;
            if (!Visible)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | 
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.Erase | Flags.DisableErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            if (!Enabled)
                mask &= Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw |
                    Flags.DisablePixelBounds | Flags.DisableParentPixelBounds | Flags.DisablePrune | Flags.DisableDraw |
                    Flags.ChildHitPath | Flags.ChildPixelBounds | Flags.ChildParentPixelBounds | Flags.ChildPrune | Flags.ChildDraw |
                    Flags.ChildDisablePixelBounds | Flags.ChildDisableParentPixelBounds | Flags.ChildDisablePrune | Flags.ChildDisableDraw |
                    Flags.Erase | Flags.EraseAll | Flags.DisableErase | Flags.DisableFutureErase | Flags.InternalBounds | Flags.InPrepareDrawList | Flags.Enabled | Flags.InDisplayUpdateList | Flags.Shareable | Flags.Closed | Flags.Filled | Flags.Edged;
            
            flags = (flags & ~mask);
        }

        private bool UpdateEventFlags(Flags mask)
        {
            // Removes from the request every action this element has disabled and, when
            // DisableErase is set, both Erase and EraseAll.
            mask &= ~(ShiftDisable(flags) | ShiftCompositeDisableErase(flags));
            // These are the bits requested but not yet set, the same as mask & ~flags.
            var pending = (flags ^ mask) & mask;
            // If everything requested is already pending there is nothing new, so the caller
            // neither queues nor reports work.
            if (pending == Flags.Empty)
                return false;
            
            flags |= pending;
            // Only new own actions, erase bits or InternalBounds count; new child bits alone are
            // stored but return false. Example: a leaf with DisableDraw gets ShapeChanged with
            // HitPath already set, so Draw is filtered out and the new PixelBounds, Prune, Erase
            // and InternalBounds make it return true.
            return AnySet(pending, Flags.HitPath | Flags.PixelBounds | Flags.ParentPixelBounds | Flags.Prune | Flags.Draw | Flags.Erase | Flags.EraseAll | Flags.InternalBounds);
        }

        //-----
        // Update Bounds Flags
        //-----

        public ElementFlags CombineLeafPrepareDraw(ElementFlags parentFlags)
        {
            var pf = parentFlags.flags;
            // Returns the effective bits for this pass and leaves this value unchanged. It takes
            // own bits plus parent-forced actions (and Erase from a parent EraseAll), minus
            // actions disabled by the element or by the parent's child-disable block, minus Erase
            // if either side has DisableErase. Example: a parent's ChildDraw adds Draw, but the
            // leaf's own DisableDraw removes it again.
            return new ElementFlags((flags | ShiftLeafParentForcePrepareDraw(pf)) & ~(ShiftDisable(flags) | ShiftParentDisable(pf) | ShiftLeafDisableErase(pf | flags)));
        }
        
        public ElementFlags CombineCompositePrepareDraw(ElementFlags parentFlags)
        {
            var pf = parentFlags.flags;
            // Also copies the parent's inherited bits, so a parent's EraseAll stays EraseAll here,
            // and DisableErase on either side clears both erase bits.
            return new ElementFlags((flags | (pf & Flags.InheritedFlags) | ShiftCompositeParentForce(pf)) & ~(ShiftDisable(flags) | ShiftParentDisable(pf) | ShiftCompositeDisableErase(pf | flags)));
        }
        
        public ElementFlags CombineLeafDraw(ElementFlags parentFlags)
        {
            var pf = parentFlags.flags;
            // The draw-phase merge neither maps EraseAll nor filters by DisableErase; the erase
            // bits are left as they were.
            return new ElementFlags((flags | ShiftLeafParentForceDraw(pf)) & ~(ShiftDisable(flags) | ShiftParentDisable(pf)));
        }
        
        public ElementFlags CombineCompositeDraw(ElementFlags parentFlags)
        {
            var pf = parentFlags.flags;
            // Like the composite prepare-draw merge without the erase filter, so inherited Erase
            // and EraseAll pass through unchanged.
            return new ElementFlags((flags | (pf & Flags.InheritedFlags) | ShiftCompositeParentForce(pf)) & ~(ShiftDisable(flags) | ShiftParentDisable(pf)));
        }

        //-----
        // Clear Event Flags
        //-----
        
        public void ClearCompositePrepareDrawFlags() { ClearPrepareDrawFlags(Flags.CompositePrepareDrawClearedFlags); }
        /// <summary>
        /// A leaf clears HitPath, PixelBounds, both erase bits, DisableFutureErase and
        /// InPrepareDrawList.
        /// </summary>
        public void ClearLeafPrepareDrawFlags() { ClearPrepareDrawFlags(Flags.PrepareDrawClearedFlags); }
        
        private void ClearPrepareDrawFlags(Flags clear)
        {
            // The order matters: DisableFutureErase must be read before the clear removes it, so
            // the erase granted on hiding becomes a lasting DisableErase.
            if ((flags & Flags.DisableFutureErase) != 0)
                flags |= Flags.DisableErase;
            ClearFlags(clear);
        }
        
        /// <summary>
        /// Also clears InDisplayUpdateList and the draw-side child requests; ChildHitPath was
        /// already cleared in the prepare-draw step.
        /// </summary>
        public void ClearCompositeDrawFlags() { ClearFlags(Flags.CompositeDrawClearedFlags); }
        /// <summary>
        /// Leaves clear only ParentPixelBounds, Prune and Draw here.
        /// </summary>
        public void ClearLeafDrawFlags() { ClearFlags(Flags.DrawActions); }
        
        private void ClearFlags(Flags clear)
        {
            // The test only skips a write; the result is the same without it.
            if ((flags & clear) != 0)
                flags &= ~clear;
        }

        private void SetFlags(Flags mask, bool value)
        {
            if (value)
                flags |= mask;
            else
                flags &= ~mask;
        }
        
        /// <summary>
        /// True only when every bit of mask is set, so an empty mask returns true.
        /// </summary>
        private bool AllSet(Flags mask) { return ((flags & mask) == mask); }
        
        //-----
        // String
        //-----
        
        public override string ToString()
        {
            // Builds debug text in five groups: A for own actions and erase, D for disables, C for
            // child actions, CD for child disables and O for other state.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            sb.Append("A: ");
            if (AllSet(Flags.HitPath)) {
                sb.Append("Hp ");
            }
            if (AllSet(Flags.PixelBounds)) {
                sb.Append("Pb ");
            }
            if (AllSet(Flags.ParentPixelBounds)) {
                sb.Append("Ppb ");
            }
            if (AllSet(Flags.Erase)) {
                sb.Append("Er ");
            }
            if (AllSet(Flags.EraseAll)) {
                sb.Append("Ea ");
            }
            if (AllSet(Flags.Prune)) {
                sb.Append("Pr ");
            }
            if (AllSet(Flags.Draw)) {
                sb.Append("Dr ");
            }
            
            sb.Append(" D: ");
            if (AllSet(Flags.DisableHitPath)) {
                sb.Append("Hp ");
            }
            if (AllSet(Flags.DisablePixelBounds)) {
                sb.Append("Pb ");
            }
            if (AllSet(Flags.DisableParentPixelBounds)) {
                sb.Append("Ppb ");
            }
            // DisableErase is listed with the disables even though its bit sits after the erase
            // bits.
            if (AllSet(Flags.DisableErase)) {
                sb.Append("Er ");
            }
            if (AllSet(Flags.DisablePrune)) {
                sb.Append("Pr ");
            }
            if (AllSet(Flags.DisableDraw)) {
                sb.Append("Dr ");
            }
            
            sb.Append(" C: ");
            if (AllSet(Flags.ChildHitPath)) {
                sb.Append("Hp ");
            }
            if (AllSet(Flags.ChildPixelBounds)) {
                sb.Append("Pb ");
            }
            if (AllSet(Flags.ChildParentPixelBounds)) {
                sb.Append("Ppb ");
            }
            if (AllSet(Flags.ChildPrune)) {
                sb.Append("Pr ");
            }
            if (AllSet(Flags.ChildDraw)) {
                sb.Append("Dr ");
            }
                        
            sb.Append(" CD: ");
            if (AllSet(Flags.ChildDisableHitPath)) {
                sb.Append("Hp ");
            }
            if (AllSet(Flags.ChildDisablePixelBounds)) {
                sb.Append("Pb ");
            }
            if (AllSet(Flags.ChildDisableParentPixelBounds)) {
                sb.Append("Ppb ");
            }
            if (AllSet(Flags.ChildDisablePrune)) {
                sb.Append("Pr ");
            }
            if (AllSet(Flags.ChildDisableDraw)) {
                sb.Append("Dr ");
            }
                        
            // The aliases have no entries of their own: PictureInitializing shows as Fil,
            // AlwaysScaleOnPageChange as Edg and EraseRectangle as Cls.
            sb.Append(" O: ");
            if (AllSet(Flags.DisableFutureErase)) {
                sb.Append("Dfe ");
            }
            if (AllSet(Flags.InternalBounds)) {
                sb.Append("Ib ");
            }
            if (AllSet(Flags.InPrepareDrawList)) {
                sb.Append("Pdl ");
            }
            if (AllSet(Flags.InDisplayUpdateList)) {
                sb.Append("Dul ");
            }
            if (AllSet(Flags.Enabled)) {
                sb.Append("En ");
            }
            if (AllSet(Flags.Shareable)) {
                sb.Append("Sh ");
            }
            // These three entries have no trailing space, so several set at once run together, for
            // example FilEdgCls.
            if (AllSet(Flags.Filled)) {
                sb.Append("Fil");
            }
            if (AllSet(Flags.Edged)) {
                sb.Append("Edg");
            }
            if (AllSet(Flags.Closed)) {
                sb.Append("Cls");
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Ignores format and provider and returns the same text as ToString().
        /// </summary>
        string System.IFormattable.ToString(string format, System.IFormatProvider formatProvider) { return ToString(); }
    }
}
