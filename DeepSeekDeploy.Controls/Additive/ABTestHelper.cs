/*
 * Holds one lazily created instance for the whole process, reached through Instance, carrying a
 * flag that starts as true.
 */
namespace DeepSeekDeploy.Controls.Additive
{
    public class ABTestHelper
    {
        public bool ABShowRag_A { get; set; } = true;

        static readonly System.Lazy<ABTestHelper> s_r_instance = new System.Lazy<ABTestHelper>(() => new ABTestHelper());


        /// <summary>
        /// 实例
        /// </summary>
        public static ABTestHelper Instance => s_r_instance.Value;
    }
}
