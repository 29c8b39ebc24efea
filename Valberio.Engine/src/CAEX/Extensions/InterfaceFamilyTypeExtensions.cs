using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.CAEX.Commands;
using Valberio.Engine.Services;
using Valberio.Engine.Xml;

namespace Valberio.Engine.CAEX.Extensions;

/// <summary>
/// this class provides extensions for the class InterfaceFamilyType
/// </summary>
public static class InterfaceFamilyTypeExtensions
{
    /// <summary>
    /// this mehtod create a interface family class out of the interface class
    /// </summary>
    /// <param name="interfaceClass">source InterfaceClassType </param>
    /// <returns>the resulted InterfaceFamilyType</returns>
    public static InterfaceFamilyType CreateInterfaceFamilyClass(this InterfaceClassType interfaceClass)
    {
        // disable undo redo during the operation inner loop
        ServiceLocator.UndoRedoService?.Pause(interfaceClass.CAEXDocument());
        // suspend service
        ServiceLocator.UniqueNameService?.Suspend();
        // switch to silent mode
        CaexCommand.IsSilent = true;

        // make a copy of the input interface
        var newInterface = interfaceClass.Copy(true, true, false);

        // based on the copied node, create a new xml node with the name of InterfaceFamilyType
        var xmlIf = new XElement(interfaceClass.XName("InterfaceClass"), newInterface.Node.Attributes(), newInterface.Node.Elements());

        // revert all the enabled services
        CaexCommand.IsSilent = false;
        // Undo/redo and the unique-name service are resumed only after the copy and the new node
        // are built, so neither sees the intermediate copy. An exception thrown before this point
        // leaves them paused and silent mode on.
        ServiceLocator.UndoRedoService?.Resume(interfaceClass.CAEXDocument());
        ServiceLocator.UniqueNameService?.Resume();

        // create the InterfaceFamilyType node based on the confirmed xmlIf node
        var resultIf = new InterfaceFamilyType(xmlIf);
        // The result wraps a detached XElement built from the copy's attributes and children. It is not inserted
        // into any document, so the caller must insert it.
        return resultIf;
    }

    [Obsolete("use interfaceClass.Insert instead.")]
    public static void Insert_InterfaceClass(this InterfaceFamilyType interfaceClass, InterfaceFamilyType newInterface)
    {
        // The second argument is passed as true here, while the mapping helpers pass false.
        interfaceClass.Insert(newInterface, true);
    }

    [Obsolete("Use interfaceClass.Descendants<InterfaceFamilyType> instead.")]
    public static IEnumerable<InterfaceFamilyType> InterfaceClassDescendants(this InterfaceFamilyType interfaceClass)
    {
        // This is a thin wrapper kept for older callers.
        return interfaceClass.Descendants<InterfaceFamilyType>();
    }

    public static InterfaceClassType New_InterfaceClass(this InterfaceFamilyType interfaceClass, string name)
    {
        // The name is handed to Append as given. Whether duplicates are renamed depends on Append.
        return interfaceClass.InterfaceClass.Append(name);
    }
}
