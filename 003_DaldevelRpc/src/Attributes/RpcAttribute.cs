/*
 * Marks an interface, method or property for RPC and supplies its exposed name, which is the name
 * given to the constructor or, when none was given, the member's own name.
 */
using System;
using System.Reflection;

namespace Daldevel.Rpc.Attributes
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property)]
    public class RpcAttribute : Attribute
    {
        readonly string name;

        public RpcAttribute(string name = null)
        {
            this.name = name;
        }

        public string GetName(MemberInfo info)
        {
            return name ?? info.Name;
        }
    }
}
