/*
 * Interface whose implementers report a Type through GetRegisteredComponentBaseClassType.
 */
using System;



/// INTERFACES
public interface IRegisteredComponent
{
	Type GetRegisteredComponentBaseClassType();
}
