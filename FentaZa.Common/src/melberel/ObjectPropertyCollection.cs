/*
 * Holds ObjectProperty items keyed by their Name; name matching is either case-sensitive or
 * ordinal case-insensitive, chosen once in the constructor. Add and Remove are internal, so code
 * outside the assembly can only look up, count and enumerate. The indexer returns null for an
 * unknown name instead of throwing, and a second GetEnumerator overload filters items by their
 * CanRead and CanWrite flags, where a null flag means either value is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace melberel
{
    /// <summary>
    /// 对象属性描述器集合
    /// </summary>
    public class ObjectPropertyCollection : IEnumerable<ObjectProperty>
    {

        /// <summary>
        /// The dictionary's key comparer is fixed when it is created; IgnoreCase only reports which
        /// comparer was chosen.
        /// </summary>
        private Dictionary<string, ObjectProperty> Items;
        private bool _IgnoreCase;

        /// <summary>
        /// 创建实例
        /// </summary>
        public ObjectPropertyCollection(bool ignoreCase)
        {
            IgnoreCase = ignoreCase;
            if (ignoreCase)
            {
                Items = new Dictionary<string, ObjectProperty>(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                Items = new Dictionary<string, ObjectProperty>();
            }
        }
        /// <summary>
        ///  获取一个值，该值表示名称的匹配是否忽略大小写
        /// </summary>
        public bool IgnoreCase
        {
            get { return _IgnoreCase; }
            private set { _IgnoreCase = value; }
        }

        /// <summary>
        /// 属性是否包含指定名称
        /// </summary>
        public bool ContainsKey(string name)
        {
            return Items.ContainsKey(name);
        }

        /// <summary>
        /// 获取属性名
        /// </summary>
        public ICollection<string> Names
        {
            // This is the dictionary's live key view, not a copy, so it reflects later Add and
            // Remove calls.
            get { return Items.Keys; }
        }

        /// <summary>
        /// 获取指定名称的属性,如果不存在返回null
        /// </summary>
        public ObjectProperty this[string name]
        {
            // A missing name gives null, while a null name makes the dictionary throw
            // ArgumentNullException.
            get
            {
                ObjectProperty value;
                return Items.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// 获取集合中的属性个数
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// 添加一个属性
        /// </summary>
        internal void Add(ObjectProperty value)
        {
            // In ignore-case mode, adding "name" while "Name" is stored throws this custom
            // Exception; adding "Name" again passes the check, and Dictionary.Add then throws
            // ArgumentException. In case-sensitive mode, "Name" and "name" are stored as separate
            // entries.
            if (IgnoreCase
                && Items.ContainsKey(value.Name)
                && Items[value.Name].Name != value.Name)
            {
                throw new Exception("在忽略大小写模式下出现仅大小写不同的重复名称");
            }
            Items.Add(value.Name, value);
        }

        /// <summary>
        /// 移除某个属性
        /// </summary>
        internal bool Remove(string name)
        {
            return Items.Remove(name);
        }

        /// <summary>
        /// Yields the values in the dictionary's enumeration order; changing the collection during
        /// enumeration makes the next MoveNext throw.
        /// </summary>
        public IEnumerator<ObjectProperty> GetEnumerator()
        {
            foreach (var item in Items.Values)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns an IEnumerator rather than an IEnumerable, so the result cannot be used in
        /// foreach directly and the caller drives MoveNext and Current. For example, (false, true)
        /// yields read-only properties, (null, true) yields every readable one, and (null, null)
        /// yields all of them.
        /// </summary>
        public IEnumerator<ObjectProperty> GetEnumerator(bool? canwrite, bool? canread)
        {

            if (canwrite == null)
            {
                if (canread == null)
                {
                    foreach (var item in Items.Values)
                    {
                        yield return item;
                    }
                }
                else
                {
                    var read = (bool)canread;
                    foreach (var item in Items.Values)
                    {
                        if (item.CanRead == read)
                        {
                            yield return item;
                        }
                    }
                }
            }
            else
            {
                if (canread == null)
                {
                    var write = (bool)canwrite;
                    foreach (var item in Items.Values)
                    {
                        if (item.CanWrite == write)
                        {
                            yield return item;
                        }
                    }
                }
                else
                {
                    var read = (bool)canread;
                    var write = (bool)canwrite;
                    foreach (var item in Items.Values)
                    {
                        if (item.CanWrite == write && item.CanRead == read)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        #region IEnumerable 成员

        /// <summary>
        /// Non-generic enumeration hands out the dictionary's value enumerator directly and yields
        /// the same items as the generic one.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }

        #endregion
    }
}
