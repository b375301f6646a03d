/*
 * Attribute holding a view type, stored at construction and exposed read-only through ViewType.
 */
using System;

namespace Cards.Micro
{
    public class ViewAttribute : Attribute
    {
        private Type type;

        public ViewAttribute(Type viewType)
        {
            type = viewType;
        }

        public Type ViewType
        {
            get { return type; }
        }
    }
}
