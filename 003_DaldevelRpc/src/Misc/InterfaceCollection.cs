/*
 * Keeps interface descriptions in an array indexed by interface ID, so remote messages carrying
 * numeric IDs resolve in constant time while names are found by linear scan. Add gives a new name
 * the next free ID, numbers its procedures from zero and stores it; a name already present returns
 * the stored entry unchanged. Set places an entry at whatever ID it already carries and grows the
 * array as needed, leaving null gaps that every ID lookup checks for. TryGetProcedureIDs maps a
 * name pair and a method signature back to the two IDs sent on the wire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Utils;

namespace Daldevel.Rpc.Misc
{
    /// <summary>
    /// Non-generic shorthand for a collection holding bare Interface entries.
    /// </summary>
    class InterfaceCollection : InterfaceCollection<Interface> { }

    /// <summary>
    /// T only has to expose an Interface through IInterfaceProvider, so the same indexing serves
    /// bare interfaces and interfaces paired with a target.
    /// </summary>
    class InterfaceCollection<T> where T : class, IInterfaceProvider
    {
        /// <summary>
        /// Slot i holds the entry whose ID is i, or null when nothing has been stored there.
        /// </summary>
        private T[] interfaces = Array.Empty<T>();

        /// <summary>
        /// Returns the entry actually held for that name, which is the argument only when the name
        /// was new.
        /// </summary>
        public T Add(T @interface)
        { 
            if (HasInterface(@interface.GetInterface().Name))
            {
                return GetInterface(@interface.GetInterface().Name);
            }

            // The ID is the current array length, so on an empty collection the first Add gets 0
            // and the second gets 1; after Set(ID 5) the next Add gets 6.
            @interface.GetInterface().ID = (ushort)interfaces.Length;

            // Procedure IDs equal their position in the Procedures array, which TryGetProcedure
            // relies on when indexing by procedure ID.
            for (int i = 0; i < @interface.GetInterface().Procedures.Length; i++)
            {
                @interface.GetInterface().Procedures[i].ID = (ushort)i;
            }

            Set(@interface);

            return @interface;
        }

        public void AddRange(T[] interfaceValues)
        {
            foreach (T interfaceValue in interfaceValues)
            {
                Add(interfaceValue);
            }
        }

        public bool HasInterface(ushort interfaceID)
        {
            // The bound check comes first so an ID beyond the array never indexes it.
            return interfaceID < interfaces.Length && interfaces[interfaceID] != null;
        }

        public bool HasProcedure(ushort interfaceID, ushort procedureID)
        {
            return HasInterface(interfaceID) && procedureID < interfaces[interfaceID].GetInterface().Procedures.Length;
        }

        /// <summary>
        /// Overwrites any entry already at this ID; Add is the path that checks names for
        /// duplicates.
        /// </summary>
        public void Set(T @interface)
        {
            // Growing to ID + 1: an entry with ID 5 in a length-2 array resizes it to 6, leaving
            // slots 2 to 4 null.
            EnsureRoomForID(@interface.GetInterface().ID);
            interfaces[@interface.GetInterface().ID] = @interface;
        }

        public void SetRange(IEnumerable<T> interfaceValues)
        {
            foreach (T interfaceValue in interfaceValues)
            {
                Set(interfaceValue);
            }
        }

        public bool TryGetInterface(string name, out T @interface)
        {
            @interface = GetInterface(name);
            return @interface != null;
        }

        /// <summary>
        /// On failure both outputs are null, so callers must check the return value before use.
        /// </summary>
        public bool TryGetProcedure(ushort interfaceID, ushort procedureID, out T @interface, out Procedure procedure)
        {
            if (HasProcedure(interfaceID, procedureID))
            {
                @interface = interfaces[interfaceID];
                procedure = @interface.GetInterface().Procedures[procedureID];
                return true;
            }

            @interface = null;
            procedure = null;
            return false;
        }

        /// <summary>
        /// Matching compares parameter types as well as the name, so overloads sharing a name
        /// resolve to distinct procedure IDs; the first match in array order wins.
        /// </summary>
        public bool TryGetProcedureIDs(string interfaceName, string procedureName, MethodInfo methodInfo, out ushort interfaceID, out ushort procedureID)
        {
            // Both IDs stay 0 when nothing matches, which is also a valid ID, so only the return
            // value signals success.
            interfaceID = 0;
            procedureID = 0;

            if (TryGetInterface(interfaceName, out T @interface))
            {
                interfaceID = @interface.GetInterface().ID;

                for (int i = 0; i < @interface.GetInterface().Procedures.Length; i++)
                {
                    Procedure procedure = @interface.GetInterface().Procedures[i];

                    if (procedure.Name == procedureName)
                    {
                        var methodInfoParameterTypes = methodInfo.GetParameterTypes();

                        if (procedure.MethodInfo.GetParameterTypes().SequenceEqual(methodInfoParameterTypes))
                        {
                            procedureID = (ushort)i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void EnsureRoomForID(int id)
        {
            // Taking the larger value means the array never shrinks when an ID lower than the
            // current length is stored.
            int newSize = Math.Max(id + 1, interfaces.Length);

            if (newSize > interfaces.Length)
            {
                Array.Resize(ref interfaces, newSize);
            }

            return;
        }

        private T GetInterface(string name)
        {
            // The null-conditional skips empty slots left by gaps; returns null when no name
            // matches.
            return interfaces.FirstOrDefault(i => i?.GetInterface()?.Name == name);
        }

        private bool HasInterface(string name)
        {
            return interfaces.Any(i => i?.GetInterface().Name == name);
        }
    }
}
