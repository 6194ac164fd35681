using System;
using System.Collections.Generic;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 参数基类。
    /// </summary>
    public abstract class ParametersBase : Dictionary<string, object>
    {
        /// <summary>
        /// 实际类型字符串的键。
        /// </summary>
        public const string RealTypeStringKey = "$RealTypeString$";

        /// <summary>
        /// 创建一个新的参数基类的实例。
        /// </summary>
        public ParametersBase() : base(StringComparer.OrdinalIgnoreCase)
        {
            // Records the concrete type's assembly-qualified name so that CopyAsRealType can
            // re-create the subclass, wherever it is declared, after a copy into a base-typed
            // instance.
            this[RealTypeStringKey] = GetType().AssemblyQualifiedName;
        }
        /// <summary>
        /// 实际类型的字符串对象。
        /// </summary>
        public string RealTypeString
        {
            get
            {
                return this[RealTypeStringKey]?.ToString();
            }
        }

        /// <summary>
        /// 尝试获取指定键的值。
        /// </summary>
        /// <typeparam name="T">要转换的目标类型。</typeparam>
        /// <param name="key">要查找的键。</param>
        /// <param name="value">如果找到键，则为与此键关联的值，否则为 0。</param>
        /// <returns>如果类型正确并且获取到了值则返回true，否则返回false。</returns>
        public bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            object val;
            return (this.TryGetValue(key, out val) && this.ConvertToT<T>(val, out value));
        }

        /// <summary>
        /// 获取指定键的值，如果设置的类型不正确则返回默认值。
        /// </summary>
        /// <typeparam name="T">返回的类型。</typeparam>
        /// <param name="key">要查找的键。</param>
        /// <param name="defaultValue">获取失败后的默认值。</param>
        /// <returns>找到的值或返回失败后的默认值。</returns>
        public T GetOrDefault<T>(string key, T defaultValue)
        {
            if (this.TryGet<T>(key, out var value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// 设置键和值。
        /// </summary>
        /// <param name="key">键。</param>
        /// <param name="value">值。</param>
        public void Set(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            this[key] = value;
        }

        /// <summary>
        /// 将指定的参数转换为T类型的值。
        /// 如果转换失败则返回false。
        /// </summary>
        /// <typeparam name="T">目标值类型。</typeparam>
        /// <param name="parameter">参数值对象。</param>
        /// <param name="value">转换成功后的值。</param>
        /// <returns>如果转换成功则返回true，否则返回false。</returns>
        protected virtual bool ConvertToT<T>(object parameter, out T value)
        {
            value = default(T);

            if (parameter == null)
            {
                return false;
            }

            // Values that already have type T are returned unchanged; for int?, a boxed int
            // matches this check.
            if (parameter is T)
            {
                value = (T) parameter;
                return true;
            }

            try
            {
                Type targetType = typeof(T);
                // A string is parsed by name (case-sensitive) and an int by numeric value; any
                // other source type for an enum returns false.
                if (targetType.IsEnum)
                { 
                    //如果目标类型为枚举
                    if(parameter is string)
                    { 
                        //如果参数是字符串
                        value = (T)Enum.Parse(targetType, (string)parameter);
                        return true;
                    }
                    if (parameter is int intVal)
                    { 
                        //如果参数是整数
                        value = (T)Enum.ToObject(targetType, intVal);
                        return true;
                    }
                }
                else
                { 
                    //其他一般类型直接转换
                    value = (T)Convert.ChangeType(parameter, targetType);
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 复制成目标类型的对象。
        /// </summary>
        /// <typeparam name="T">返回的类型。</typeparam>
        /// <returns>返回和源相同参数的目标类型对象。</returns>
        public virtual T CopyAs<T>() where T : ParametersBase, new()
        {
            var p = new T();
            foreach (var item in this)
            {
                // All entries are copied, including the real-type key, which then names the source
                // type rather than T.
                p[item.Key] = item.Value;
            }

            return p;
        }

        /// <summary>
        /// 复制成实际类型的对象。
        /// </summary>
        /// <returns>返回和源相同参数的实际类型对象。</returns>
        public virtual ParametersBase CopyAsRealType()
        {
            // The assembly-qualified name lets Type.GetType find types of other assemblies too.
            var p = Activator.CreateInstance(Type.GetType(RealTypeString)) as ParametersBase;
            p.CopyFrom(this);
            return p;
        }

        /// <summary>
        /// 将源对象的参数复制到当前对象中。
        /// </summary>
        /// <param name="parameters">要复制的源参数对象。</param>
        public virtual void CopyFrom(ParametersBase parameters)
        {
            foreach (var item in parameters)
            {
                this[item.Key] = item.Value;
            }
        }
    }
}
