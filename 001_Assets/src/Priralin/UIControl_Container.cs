/*
 * A control that owns an ordered list of child controls and passes lifecycle calls down to them:
 * OnAdd, OnRemove, Update, layout, Pack, visibility and visitors. A child's place in the list
 * comes from an explicit index, plain appending or insertion by ascending sortOrder, and that
 * order is the order of updates, searches and visits. Init creates the children listed in the
 * info, moves the children of "add_to" entries into an existing descendant with the same id, then
 * writes text into every nested label. Adds and removes queued in the deferred lists are applied
 * at the start of the next Update. The search helpers walk the subtree depth-first and count the
 * container itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Priralin
{
    /// <summary>
    /// A container control.
    /// This control can contain other controls and mantain all of them until it's time to destroy it.
    /// </summary>
    public class UIControl_Container : UIControl
    {
        /// <summary>
        /// addList and removeList are created when first needed and set back to null once Update
        /// has drained them.
        /// </summary>
        protected List<UIControl> children = new List<UIControl>();
        protected List<UIControl> addList;
        protected List<UIControl> removeList;

        public UIControl_Container()
            : base()
        {
        }

        /// <summary>
        /// Adds a new control.
        /// </summary>
        public T Add<T>(T c, bool realign = true, int order = -1) where T : UIControl
        {
            // Returns c on success. It returns null, after logging an error, for a null control or
            // one that already has a parent.
            if (c != null)
            {
                if (c.parent != null)
                {
                    Debug.LogError("Control already has a parent!");
                    return null;
                }
                if (c.parent != null)
                {
                    c.parent.Remove(c);
                    c.parent = null;
                }


                // An explicit order is used only when it lies within the current list. The default
                // -1, or an index at or past Count, falls through to the other rules.
                if (order >= 0 && order < children.Count)
                {
                    children.Insert(order, c);
                }
                else if (info != null && !info.sortChildren)
                {
                    children.Add(c);
                }
                else //sorting
                {
                    // Inserts before the first child with a larger sortOrder, so equal values keep
                    // arrival order. With sortOrders [1,3], adding 2 goes to index 1, giving
                    // [1,2,3], and another 3 finds no larger value and is appended. This branch
                    // also runs when info is null.
                    float sortOrder = c.info.sortOrder;

                    bool added = false;
                    for (int i = 0; i < children.Count; i++)
                    {
                        if (children[i] != null && children[i].info != null && children[i].info.sortOrder > sortOrder)
                        {
                            children.Insert(i, c);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        children.Add(c);
                    }
                }

                // parent is set before OnAdd so the child's hook already sees its parent.
                // Realigning is optional so bulk builds such as Init can skip it.
                c.parent = this;
                c.OnAdd();
                if (realign)
                {
                    c.Realign();
                }

                return c;
            }
            Debug.LogError("Attempted to add a null control!");
            return null;
        }

        /// <summary>
        /// Adds a child to the list of children to add next barrage update.
        /// It's done this way so as to not modify children while we are looping through them in
        /// their Update() method.  This can cause some nasty bugs.
        /// </summary>
        /// <param name="child">Child.</param>
        public void AddToAddList(UIControl child)
        {
            // Null is ignored. At the next Update the child is added with the default realign and
            // the usual ordering rules.
            if (child != null)
            {
                if (addList == null)
                {
                    addList = new List<UIControl>();
                }

                addList.Add(child);
            }
        }

        /// <summary>
        /// Creates a control of the given type and automatically parents it.
        /// </summary>
        public T CreateAndAddControl<T>(string id, bool realign = true) where T : UIControl
        {
            T c = UISystem.CreateControl<T>(id);
            // Returns null when UISystem creates nothing for the id; otherwise it returns what Add
            // returns.
            if (c != null)
            {
                return Add<T>(c, realign);
            }
            return null;
        }

        public UIControl CreateAndAddControl(string id, bool realign = true)
        {
            return CreateAndAddControl<UIControl>(id, realign);
        }

        /// <summary>
        /// Removes a control from the list of children.
        /// </summary>
        public void Remove(UIControl c)
        {
            // OnRemove runs while the child is still parented and listed. Null is ignored, and a
            // control that is not a direct child only logs an error.
            if (c != null)
            {
                if (children.Contains(c))
                {
                    c.OnRemove();
                    c.parent = null;
                    children.Remove(c);
                }
                else
                {
                    Debug.LogError("The specified control does not belong to this container.");
                }
            }
        }

        /// <summary>
        /// Removes a control; when deferred, at the next Update, so as not to modify children while we are looping
        /// through them (e.g. a child's handler removing the child).
        /// </summary>
        public void Remove(UIControl c, bool deferred)
        {
            if (!deferred)
            {
                Remove(c);
                return;
            }
            // Entries are queued unchecked. At the next Update each goes through Remove, which
            // ignores null and logs for a control that is not a child.
            if (removeList == null)
            {
                removeList = new List<UIControl>();
            }
            removeList.Add(c);
        }

        /// <summary>
        /// Gives a container made with new its info, with no children created from it.
        /// </summary>
        public void SetInfo(UIControlInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Removes all children from this control
        /// </summary>
        public void RemoveAll()
        {
            // Each Remove shrinks the list, so the loop ends once it is empty, and every child
            // receives OnRemove.
            while (children.Count > 0)
            {
                Remove(children[0]);
            }
        }

        public bool Contains(UIControl c)
        {
            return children.Contains(c);
        }

        public override void OnAdd()
        {
            // The container's own hook runs first, then each child's, so the whole subtree is
            // notified. OnRemove below follows the same order.
            base.OnAdd();
            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];
                c.OnAdd();
            }
        }

        public override void OnRemove()
        {
            base.OnRemove();
            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];
                c.OnRemove();
            }
        }

        public override void Update()
        {
            // Queued adds run before queued removes, so a control queued for both in the same
            // frame ends up removed. After that the container updates itself, then each non-null
            // child in order if updateChildren is set.
            if (addList != null)
            {
                for (int i = 0; i < addList.Count; i++)
                {
                    UIControl c = addList[i];
                    Add(c);
                }
                addList = null;
            }

            if (removeList != null)
            {
                for (int i = 0; i < removeList.Count; i++)
                {
                    Remove(removeList[i]);
                }
                removeList = null;
            }

            base.Update();
            if (info.updateChildren)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    UIControl c = children[i];
                    if (c != null)
                        c.Update();
                }
            }
        }

        public override void Init(UIControlInfo info)
        {
            // Children from the combined child list are added without realigning. "add_to" entries
            // are never attached themselves; their children are moved into an existing descendant
            // instead.
            base.Init(info);

            int count = info.combinedChildrenCount;
            List<UIControl_Container> addToControls = null;

            for (int i = 0; i < count; i++)
            {
                UIControlInfo childInfo = info.GetCombinedChild(i);
                UIControl child = UISystem.CreateControl<UIControl>(childInfo);

                if (childInfo.type != "add_to")
                {
                    Add(child, false);
                }
                else
                {
                    UIControl_Container container = child as UIControl_Container;
                    if (container != null)
                    {
                        if (addToControls == null) addToControls = new List<UIControl_Container>();
                        addToControls.Add(container);
                    }
                    else
                    {
                        Debug.LogError("add_to must be a container");
                    }
                }
            }

            if (addToControls != null)
            {
                UIControl_Container info_container;
                // add_to entries are handled last to first. FindControl searches this container's
                // whole subtree, itself included, for the entry's id. Each child's parent is
                // cleared first so that Add accepts it.
                for (int i = addToControls.Count - 1; i >= 0; i--)
                {
                    info_container = addToControls[i];
                    UIControl_Container container = FindControl<UIControl_Container>(info_container.info.id);
                    if (container != null)
                    {
                        for (int ii = 0; ii < info_container.ChildCount(); ii++)
                        {
                            info_container.children[ii].parent = null;
                            container.Add(info_container.children[ii], false);
                        }
                    }
                    else
                    {
                        Debug.LogError("<add_to id=\"" + info_container.info.id + "\"> control not found.");
                    }
                }
            }

            //Apply text specified in the control's info first
            if (info.text != null && info.text.Length > 0)
            {
                SetTextInChildLabels(info.text);
            }

            //Apply text specified in the control's info second, as this is recommended as the best way to go for diferent languages.
            if (info.textId != null && info.textId.Length > 0)
            {
                // Because textId is applied after text, the string looked up through UIText
                // overwrites the literal text when both are set.
                SetTextIdInChildLabels(info.textId);
            }
        }

        public override void Redimension()
        {
            // The container's own dimensions are computed first, then each child's.
            base.Redimension();
            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];
                c.Redimension();
            }
        }

        public override void Reposition()
        {
            // Children are repositioned before the container itself, the reverse of Redimension.
            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];
                c.Reposition();
            }
            base.Reposition();
        }

        public override void Pack()
        {
            // Children are packed first, so nested containers have their final sizes before
            // FitChildren measures them. Keeping within view comes last.
            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];
                c.Pack();
            }

            FitChildren();

            if (info.keepWithinView)
            {
                KeepWithinView();
            }
        }

        protected void FitChildren()
        {
            if (info.fitChildren)
            {
                // The visitor measures this whole subtree. x and y are zeroed so only the measured
                // width and height become the dimensions. base.Reposition then places this control
                // alone, not its children.
                UIChildrenBounds visitor = new UIChildrenBounds(this);
                Accept(visitor);
                Rect r = visitor.bounds;
                r.x = r.y = 0;
                dimensions = r;
                base.Reposition();
            }
        }

        public void SetTextIdInChildLabels(string textId)
        {
            SetTextInChildLabels(UIText.Get(textId));
        }

        public void SetTextInChildLabels(string s)
        {
            // A null string becomes empty. Every nested label receives the same string, including
            // this control if it is itself a label.
            if (s == null) s = string.Empty;
            List<UIControl_Label> labels = this.FindControls<UIControl_Label>();
            if (labels != null)
            {
                for (int i = 0; i < labels.Count; i++)
                {
                    UIControl_Label l = labels[i];
                    l.text = s;
                }
            }
        }

        public T FindControl<T>(string id, bool recursive = true) where T : UIControl
        {
            // Searches depth-first in pre-order: this control, then each child and its whole
            // subtree before the next child. A child whose id matches but whose type does not only
            // logs a warning, and the search goes on into it. With recursive false only direct
            // children are checked, while nested calls always recurse.
            if (this is T && this.id == id)
            {
                return this as T;
            }

            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    UIControl c = children[i];
                    if (c.id == id)
                    {
                        if (c is T)
                        {
                            return (T)c;
                        }
                        else
                        {
                            Debug.LogWarning("Found a controller with id: '" + id + "', but its type is " + c.GetType().ToString() + " instead of " + typeof(T).ToString());
                        }
                    }

                    if (recursive && c is UIControl_Container)
                    {
                        UIControl foundChild = ((UIControl_Container)c).FindControl<T>(id);
                        if (foundChild != null)
                        {
                            return (T)foundChild;
                        }
                    }
                }
            }

            return null;
        }

        public T FindControl<T>(bool recursive = true) where T : UIControl
        {
            // Returns the first control of type T, this one included, in the same depth-first
            // pre-order.
            if (this is T)
            {
                return this as T;
            }

            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];

                if (c is T)
                {
                    return (T)c;
                }

                if (recursive && c is UIControl_Container)
                {
                    UIControl foundChild = ((UIControl_Container)c).FindControl<T>();
                    if (foundChild != null)
                    {
                        return (T)foundChild;
                    }
                }
            }

            return null;
        }

        public List<T> FindControls<T>(List<T> listToAddTo = null, bool recursive = true) where T : UIControl
        {
            // Appends to listToAddTo, creating it if null, and returns it. When recursing, a
            // container child is handled by its own call, which adds the child first if it is a T
            // and then its subtree.
            if (listToAddTo == null)
            {
                listToAddTo = new List<T>();
            }

            if (this is T)
            {
                listToAddTo.Add(this as T);
            }

            for (int i = 0; i < children.Count; i++)
            {
                UIControl c = children[i];

                if (recursive && c is UIControl_Container)
                {
                    ((UIControl_Container)c).FindControls<T>(listToAddTo);
                }
                else if (c is T)
                {
                    listToAddTo.Add(c as T);
                }
            }

            return listToAddTo;
        }

        public override string ToString()
        {
            string s = base.ToString();
            // Raises the shared static UIControl.__toStringTabs while the children print and
            // lowers it afterwards, so each nested level sees a count one higher than its parent.
            UIControl.__toStringTabs++;
            foreach (UIControl c in children)
            {
                s += c.ToString();
            }
            UIControl.__toStringTabs--;
            return s;
        }

        public override VisitResult Accept(UIControlVisitor visitor, int depth)
        {
            // Abort from any node stops the whole walk and is passed upward. SkipBranch on this
            // container skips its children, but its parent still goes on to the siblings. Children
            // are visited at depth+1, and a child's SkipBranch is treated like Continue here.
            VisitResult result = base.Accept(visitor, depth);
            if (result == VisitResult.Abort)
            {
                return VisitResult.Abort;
            }
            if (result == VisitResult.SkipBranch)
            {
                return VisitResult.Continue;
            }

            depth++;
            for (int i = 0; i < children.Count; i++)
            {
                UIControl child = children[i];
                result = child.Accept(visitor, depth);
                if (result == VisitResult.Abort)
                {
                    return VisitResult.Abort;
                }
            }
            return VisitResult.Continue;
        }

        public delegate bool CollideFunc(UIControl control, Vector2 pos);
        public CollideFunc customCollideFunc = null;

        public static bool DefaultCollideFunc(UIControl control, Vector2 pos)
        {
            // Edges are inclusive. A screen rect at x=10, y=20, width 100 and height 50 contains
            // (110,70) but not (111,70).
            Rect r = control.ComputeScreenRect();
            if (
                   r.x <= pos.x 
                && r.y <= pos.y 
                && r.x + r.width >= pos.x 
                && r.y + r.height >= pos.y
            ){
                return true;
            }
            return false;
        }

        public UIControl GetChildByIndex(int index){
            // There is no range check: the List indexer throws ArgumentOutOfRangeException outside
            // 0 to ChildCount()-1.
            return children[index];
        }

        public int ChildCount(){
            return children != null ? children.Count : 0;
        }

        //returns true if the position touches the control
        public bool Collide(Vector2 pos) 
        {
            // A custom function fully replaces the default rectangle test.
            if (customCollideFunc == null)
            {
                return DefaultCollideFunc(this, pos);
            }
            return customCollideFunc(this, pos);
        }

        public override void OnBecomeVisible()
        {
            // The container is notified first, then each child.
            base.OnBecomeVisible();
            foreach (UIControl control in children)
            {
                control.OnBecomeVisible();
            }
        }

        public void RemoveHandlersOfTypeRecursively<T>() where T: UIControlHandler
        {
            // Handlers are removed from this control first. Container children then recurse, and
            // other children remove their own.
            RemoveHandlersOfType<T>();

            if (children == null) return;

            foreach (UIControl c in children)
            {
                UIControl_Container container = c as UIControl_Container;
                if (container != null)
                {
                    container.RemoveHandlersOfTypeRecursively<T>();
                }
                else
                {
                    c.RemoveHandlersOfType<T>();
                }
            }
        }

        public List<T> FindHandlers<T>(bool recursively = true, List<T> addTo = null) where T:UIControlHandler
        {
            // Collects this control's handlers of type T, then descends only into children that
            // are containers, so handlers on non-container children are not collected. Results are
            // appended to addTo, which is returned.
            if (addTo == null) addTo = new List<T>();

            for (int i = 0; handlers != null && i < handlers.Count; i++)
            {
                T ch = handlers[i] as T;
                if(ch != null) addTo.Add(ch);
            }

            for (int i = 0; recursively && (children != null && i < children.Count); i++)
            {
                UIControl_Container c = children[i] as UIControl_Container;
                if (c != null)
                {
                    c.FindHandlers<T>(true, addTo);
                }
            }

            return addTo;
        }

        public override T FindHandler<T>()
        {
            // The container's own handler wins. Otherwise the children are tried in order and the
            // first non-null result is returned, which can come from deep inside a container
            // child.
            T handler = base.FindHandler<T>();
            if (handler == null)
            {
                for (int i = 0; children != null && i < children.Count; i++)
                {
                    if (children[i] != null) handler = children[i].FindHandler<T>();
                    if (handler != null) break;
                }
            }
            return handler;
        }

        public bool IsTapped()
        {
            // True only in the frame one of mouse buttons 0 to 3 goes down with the mouse over the
            // control. It reads the mouse position only.
            if (
                Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || Input.GetMouseButtonDown(3)
                )
            {
                Vector2 pos = Input.mousePosition;
                pos.y = Screen.height - pos.y;
                if (Collide(pos))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInputOver()
        {
            // Like IsTapped, but true in every frame while any of those buttons is held over the
            // control.
            if (
                Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) || Input.GetMouseButton(3)
                )
            {
                Vector2 pos = Input.mousePosition;
                pos.y = Screen.height - pos.y;
                if (Collide(pos))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
