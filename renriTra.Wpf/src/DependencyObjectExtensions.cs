/*
 * Extension methods that search the WPF visual tree through VisualTreeHelper. Downward searches
 * are depth-first in pre-order: a child is tested, then its whole subtree, before its next
 * sibling, so the first match is the first in that order, not the shallowest. FindVisualChildren
 * builds on GetChildVisualObjects and yields every match lazily, FindVisualChild returns only one,
 * and the upward search follows GetParent links.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace renriTra.Wpf {
    /// <summary>
    /// DependencyObjectの拡張メソッド
    /// </summary>
    public static class DependencyObjectExtensions {
        /// <summary>
        /// 子ビジュアルの内、指定した型に適合する要素を返す
        /// </summary>
        /// <typeparam name="TChild">取得したい子要素の型</typeparam>
        /// <param name="obj">親ビジュアル</param>
        /// <param name="name">取得したい子要素のName; null指定時はnameによる識別を無効化される</param>
        public static TChild FindVisualChild<TChild>(this DependencyObject obj, string name) where TChild : FrameworkElement {
            // The starting element itself is never tested, only its descendants.
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(obj); i < count; i++) {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is TChild) {
                    var childElement = child as TChild;
                    if (childElement.Name == name || name == null) {
                        return childElement;
                    }
                }

                // Recursing before moving to the next sibling gives the depth-first order; a null
                // result means nothing in that subtree matched, so the loop continues.
                var result = FindVisualChild<TChild>(child, name);
                if (result != null) {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 親のビジュアルツリーから指定した型の一番近い要素を取得
        /// </summary>
        /// <typeparam name="T">取得したい親要素の型</typeparam>
        /// <param name="obj">子ビジュアル</param>
        public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject {
            // The element itself is tested first, so an element that is already a T is returned as
            // is; the walk ends with null after passing the root.
            while (obj != null) {
                if (obj is T) {
                    return (T)obj;
                }

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        public static IEnumerable<DependencyObject> GetChildVisualObjects(this DependencyObject parent) {
            // A null parent yields an empty sequence instead of throwing, and only direct children
            // are returned.
            if (parent != null) {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < count; i++) {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject obj) where T : DependencyObject {
            foreach (var child in obj.GetChildVisualObjects()) {
                if (child != null && child is T) {
                    yield return (T)child;
                }

                // Recursing after each child yields a child before any of its descendants, so
                // matches come out in the same depth-first order as FindVisualChild.
                foreach (var childOfChild in child.FindVisualChildren<T>()) {
                    yield return childOfChild;
                }
            }
        }
    }
}
