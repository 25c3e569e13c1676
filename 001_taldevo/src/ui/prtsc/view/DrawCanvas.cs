/*
 * Holds the shapes and text boxes drawn on the capture canvas and tracks which one is selected.
 * Each DrawItem, DrawPath and DrawText calls ClearItem and then AddItem from its mouse-down
 * handler. The static Self is the most recently constructed canvas, and DrawText uses it to look
 * up registered names. UpdateChildLoc shifts every child and reports each moved element to the
 * window by its child index.
 */
using taldevo.ui.prtsc;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace taldevo.ui.prtsc.view
{
    public class DrawCanvas : Canvas
    {
        static DrawCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawCanvas), new FrameworkPropertyMetadata(typeof(DrawCanvas)));
        }

        /// <summary>
        /// Every constructor overwrites this, so it holds the canvas created last.
        /// </summary>
        private static DrawCanvas _Self;

        public DrawCanvas()
        {
            _Self = this;
            selectedItems = new List<ISelectable>();
        }

        public static DrawCanvas Self
        {
            get { return _Self; }
            set { _Self = value; }
        }
        private List<ISelectable> selectedItems;
        public List<ISelectable> SelectedItems
        {
            get
            {
                // Recreates the list if it was set to null, so callers never get null back.
                if (selectedItems == null)
                    selectedItems = new List<ISelectable>();
                return selectedItems;
            }
            set { selectedItems = value; }
        }
        //判断是否有剪贴板新加的子元素
        public bool IsRegister(String name)
        {
            // DrawText checks this to choose between refreshing its limits and registering itself.
            return this.FindName(name) != null;
        }
        //获取已选中项
        public ISelectable GetSelected()
        {
            // Returns the first entry whose IsSelected is true, or null when there is none,
            // including when the list is empty.
            foreach (ISelectable item in SelectedItems)
            {
                if (item.IsSelected)
                    return item;
            }
            return null;
        }

        public void AddItem(ISelectable newItem)
        {
            // Deselects the old entries before clearing, so AddItem leaves exactly one selected
            // item.
            foreach (ISelectable item in SelectedItems)
            {
                item.IsSelected = false;
            }
            SelectedItems.Clear();
            newItem.IsSelected = true;
            SelectedItems.Add(newItem);
        }

        /// <summary>
        /// 更新元素位置/使超出边界的元素能手动更新位置到边界内
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        public void UpdateChildLoc(double X, double Y)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                FrameworkElement currentElement = Children[i] as FrameworkElement;
                double x = Canvas.GetLeft(currentElement);
                double y = Canvas.GetTop(currentElement);
                // A NaN offset leaves that axis unchanged. A child with no Left or Top set reads
                // as NaN and stays NaN.
                if (!double.IsNaN(X))
                    x += X;
                if (!double.IsNaN(Y))
                    y += Y;
                Canvas.SetLeft(currentElement, x);
                Canvas.SetTop(currentElement, y);
                PrtscWindow.Entity().SetListLimit(i, currentElement);
            }
        }
        /// <summary>
        /// 清空选中图形，用于操作文字元素不选中其它元素的工具栏
        /// </summary>
        public void ClearItem()
        {
            // Walks every child rather than SelectedItems, so items that are not in the list are
            // also deselected.
            for (int i = 0; i < Children.Count; i++)
            {
                var currentElement = Children[i];
                if (currentElement is DrawText)
                {
                    (currentElement as DrawText).Focus();
                    (currentElement as DrawText).IsSelected = (currentElement as DrawText).TextFocus = false;
                }
                if (currentElement is DrawItem)
                    (currentElement as DrawItem).IsSelected = false;
                if (currentElement is DrawPath)
                    (currentElement as DrawPath).IsSelected = false;
            }
        }
        public void Clear()
        {
            foreach (ISelectable item in SelectedItems)
            {
                item.IsSelected = false;
                if (item is DrawText)
                    (item as DrawText).TextFocus = false;
            }
            SelectedItems.Clear();
        }
    }
}
