using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using GalaSoft.MvvmLight.Ioc;

namespace DeepSeekDeploy.Controls.Helpers
{
    /// <summary>
    /// XAML 中从 SimpleIoc 取视图模型：DataContext="{helpers:Ioc {x:Type models:AppLeftViewModel}}"。
    /// 与代码里 SimpleIoc.Default.GetInstance 取到的是同一个实例。
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class IocExtension : MarkupExtension
    {
        public IocExtension() { }

        public IocExtension(Type type)
        {
            Type = type;
        }

        [ConstructorArgument("type")]
        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The designer has no registrations, so it gets no view model.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return null;
            return SimpleIoc.Default.GetInstance(Type);
        }
    }
}
