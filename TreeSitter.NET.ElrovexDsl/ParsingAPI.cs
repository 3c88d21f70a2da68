/*
 * Defines the parsing abstraction: an IParser turns text into a disposable ITree whose Root is an
 * INode exposing its text, type, children, named children and lookups by field name.
 */
using System;
using System.Collections.Generic;

namespace TreeSitter.NET.ElrovexDsl;

public interface INode
{
    string Text { get; }
    string Type { get; }
    IReadOnlyCollection<INode> Children { get; }
    IReadOnlyCollection<INode> NamedChildren { get; }

    INode Child(int index);
    INode NamedChild(int index);

    int ChildrenCount { get; }
    int NamedChildrenCount { get; }

    INode? ChildByFieldName(string fieldName);

    bool TryGetChildByFieldName(string fieldName, out INode? childNode);

    bool HasError { get; }
}

public interface ITree : IDisposable
{
    INode Root { get; }
}

public interface IParser : IDisposable
{
    ITree ParseString(string text);
}
