/*
 * Discovers firmware control builders through MEF from the executing assembly once, when the
 * single shared instance is created, and hands out controls built by them. The builders are kept
 * sorted with managed ones first. The ITurnOnControl and IFirmwareControl overloads try each
 * builder in turn until one succeeds, while the IHubControl and USBLibControl overloads go
 * straight to the first UnmanagedFirmwareControlBuilder. When composition produced no builders,
 * every overload returns false with its control set to null, and load failures are written to the
 * logger held by LoggerHost.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

using NORSAVEX.Model;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// 提供對控制物件的建立服務
    /// </summary>
    public class ControlBuildManager
    {
        private readonly Type _excludedType = typeof(ControlBuildManager);
        /// <summary>
        /// Created by the static initializer, so Compose runs the first time the class is used;
        /// Current returns this one instance.
        /// </summary>
        private static readonly ControlBuildManager Instance = new ControlBuildManager();

        /// <summary>
        /// 判斷Manager初始化是否成功
        /// </summary>
        public bool IsValid
        {
            get
            {
                // True only when Compose produced at least one builder; a null array and the empty
                // array that Compose returns after an error both give false.
                return Builders?.Length > 0 == true;
            }
        }

        public static ControlBuildManager Current
        {
            get { return Instance; }
        }

        private IFirmwareControlBuilder[] Builders { get; set; }
        private ControlBuildManager()
        {
            Builders = Compose();
        }

        /// <summary>
        /// 嘗試建立控制物件
        /// </summary>
        /// <param name="rawData">韌體來源目錄</param>
        /// <param name="control">控制物件</param>
        /// <returns>是否成功建立物件</returns>
        public bool TryCreate(PlatformPath rawData, out ITurnOnControl control)
        {
            bool result = false;
            control = null;
            Exception innerException = null;
            if(IsValid)
            {
                // Builders are tried in the order Compose produced, managed first; the first one
                // that succeeds wins and the later ones are not asked.
                foreach(IFirmwareControlBuilder builder in Builders)
                {
                    if(builder.TryCreate(rawData, out control, out innerException))
                    {
                        result = true;
                        break;
                    }
                }
            }
            // Only the exception from the last builder tried survives the loop, so an error is
            // logged when nothing was created and that last builder reported an exception.
            if(control == null && innerException != null)
                LoggerHost.Current.Logger.Error($"Fail to load:{rawData.ToPath()}");
            return result;
        }

        public bool TryCreate(PlatformPath rawData, out IHubControl control, out Exception ex)
        {
            bool result = false;
            if(IsValid)
            {
                // Only the first builder of type UnmanagedFirmwareControlBuilder is used here; no
                // other builder is consulted for hub controls.
                var builder = Builders.OfType<UnmanagedFirmwareControlBuilder>().FirstOrDefault();
                if(!builder.TryCreate(rawData, out control, out ex))
                {
                    var message = $"Fail to load:{rawData.ToPath()}";
                    if(ex != null)
                        LoggerHost.Current.Logger.Error(message);
                    else
                        LoggerHost.Current.Logger.Error(message);
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                control = null;
                ex = null;
            }
            return result;
        }
        public bool TryCreate(PlatformPath rawData, out USBLibControl control, out Exception ex)
        {
            bool result = false;
            if(IsValid)
            {
                // Same single-builder path as the IHubControl overload, but it produces a
                // USBLibControl.
                var builder = Builders.OfType<UnmanagedFirmwareControlBuilder>().FirstOrDefault();
                if(!builder.TryCreate(rawData, out control, out ex))
                {
                    var message = $"Fail to load:{rawData.ToPath()}";
                    if(ex != null)
                        LoggerHost.Current.Logger.Error(message);
                    else
                        LoggerHost.Current.Logger.Error(message);
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                control = null;
                ex = null;
            }
            return result;
        }

        /// <summary>
        /// 嘗試建立控制物件
        /// </summary>
        /// <param name="rawData">韌體來源目錄</param>
        /// <param name="control">韌體控制物件</param>
        /// <returns>是否成功建立物件</returns>
        public bool TryCreate(PlatformPath rawData, out IFirmwareControl control)
        {
            bool result = false;
            control = null;
            Exception innerException = null;
            if(IsValid)
            {
                foreach(IFirmwareControlBuilder builder in Builders)
                {
                    // Same first-success search as the ITurnOnControl overload, but it produces an
                    // IFirmwareControl.
                    if(builder.TryCreate(rawData, out control, out innerException))
                    {
                        result = true;
                        break;
                    }
                }
            }
            if(control == null && innerException != null)
                LoggerHost.Current.Logger.Error($"Fail to load:{rawData.ToPath()}");

            return result;
        }

        #region
        /// <summary>
        /// MEF Compose
        /// </summary>
        private IFirmwareControlBuilder[] Compose()
        {
            IFirmwareControlBuilder[] result;
            try
            {
                AssemblyCatalog catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
                CompositionContainer container = new CompositionContainer(catalog);
                // OrderByDescending on a bool puts IsManaged == true first, so builders A
                // (unmanaged) and B (managed) become [B, A]; the sort is stable, so builders with
                // equal IsManaged keep their export order.
                result = container.GetExportedValues<IFirmwareControlBuilder>().OrderByDescending(p => p.IsManaged).ToArray();
            }
            catch(Exception ex)
            {
                LoggerHost.Current.Logger.Error("Fail to Compose", ex);
                // An empty array rather than null, so IsValid reports false and every TryCreate
                // overload takes its not-valid path.
                result = new IFirmwareControlBuilder[0];
            }
            return result;
        }
        #endregion
    }
}
