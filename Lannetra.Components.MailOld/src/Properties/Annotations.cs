/*
 * Enums taken as parameters by code-annotation attributes. In the flag sets, composite members are
 * built with OR, so UpdatedContent is 6, WithMembers is 3 and the ImplicitUseKindFlags Default is
 * 7.
 */
using System;

namespace Lannetra.Components.MailOld.Properties
{
	public enum AssertionConditionType
	{
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3
	}
	[Flags]
	public enum CollectionAccessType
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		UpdatedContent = ModifyExistingContent | 4
	}
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Declaring Default ahead of the members it combines is allowed because enum constants
		/// resolve regardless of declaration order.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8
	}
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		WithMembers = Itself | Members
	}
}
