/*
 * Untyped clipboard: items go in as IEnumerable, and Paste takes the wanted Type at runtime.
 */
using Cards.Documents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Cards.Services
{
    public interface IClipboard
    {
        void Copy(IEnumerable items);
        void Cut(IEnumerable items);
        IPaste Paste(Type t);
    }
}
