/*
 * Empty attribute class that carries no data and serves only as a marker.
 */
using System;

namespace Mist
{
	public class AutoSerializeAttribute : Attribute
	{
	}
}
