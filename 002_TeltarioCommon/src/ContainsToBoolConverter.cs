/*
 * Contains converter that yields true when found and false otherwise.
 */
using System;

namespace Teltario.Common
{
    public class ContainsToBoolConverter : ContainsConverter<Boolean>
    {
        public ContainsToBoolConverter() : base(true, false) { } 
    }
}
