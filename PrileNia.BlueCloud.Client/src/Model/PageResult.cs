/*
 * Mutable page container whose properties all have setters, with Content starting as an empty list
 * so ToString works before anything is assigned. ToString writes the type name, the items in
 * brackets, then the four counters through the name/value helper.
 */
using System.Collections.Generic;
using System.Text;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// One page of search results: the items in Content, plus the page number (zero-based), the
    /// page size and the totals over all pages.
    /// </summary>
    public class PageResult<T>
    {
        private List<T> content = new List<T>();
        private long totalElements;
        private int totalPages;
        private int number;
        private int size;

        public List<T> Content
        {
            get => content;
            set => content = value;
        }

        public long TotalElements
        {
            get => totalElements;
            set => totalElements = value;
        }

        public int TotalPages
        {
            get => totalPages;
            set => totalPages = value;
        }

        public int Number
        {
            get => number;
            set => number = value;
        }

        public int Size
        {
            get => size;
            set => size = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            sb.Append("Content=[");
            // Items are comma-joined with no trailing comma: a, b and c give Content=[a,b,c], and
            // an empty list gives Content=[]. Each item is written with its own ToString, and a
            // null item as nothing.
            for (int i = 0; i < Content.Count; i++)
            {
                sb.Append(Content[i]);
                if (i != Content.Count - 1) sb.Append(",");
            }
            sb.Append("],");
            StringUtil.Append(sb, "TotalElements", TotalElements).Append(",");
            StringUtil.Append(sb, "TotalPages", TotalPages).Append(",");
            StringUtil.Append(sb, "Number", Number).Append(",");
            StringUtil.Append(sb, "Size", Size);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
