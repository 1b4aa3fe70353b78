/*
 * Declares a member-less marker attribute that can be applied only to properties.
 */
using System;

namespace EmberPlusView.Aop
{
  [AttributeUsage(AttributeTargets.Property)]
  class NotifyOffAttribute : Attribute {}
}
