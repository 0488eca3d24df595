/*
 * Builds, caches per culture and serves a fixed catalogue of alarm rule templates, either one
 * template by id or all of them as a list. Callers get the one shared factory from Instance. Both
 * lookup methods take templateMapLock and, on the first request for a culture name, have
 * PopulateTemplateList build that culture's dictionary, which they then read from
 * localizedTemplateMap. PopulateTemplateList switches the thread's cultures while the group
 * builders run, so localized names, descriptions and labels follow the requested culture, and it
 * restores them afterwards. The measurement-name constants link each template's input signals to
 * its output alarm signals.
 */
using SE.IONServices.DataProcessor;
using SoftwareAlarms.Core.Resx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SoftwareAlarms.Core.Model
{
    /// <summary>
    /// Factory that can be used to retrieve a list of supported alarm rule templates.
    /// </summary>
    public class AlarmRuleTemplateFactory
    {
        /// <summary>
        /// Input measurement names for the three line-to-line voltages. OverVoltLL and UnderVoltLL
        /// both list them in AB, BC, CA order, so changing one of these strings changes the input
        /// of both templates.
        /// </summary>
        private const string MeasurementSystemName_VoltageAB = "Voltage Phases AB";
        private const string MeasurementSystemName_VoltageBC = "Voltage Phases BC";
        private const string MeasurementSystemName_VoltageCA = "Voltage Phases CA";

        /// <summary>
        /// Line-to-neutral counterparts of the constants above. OverVoltLN and UnderVoltLN read
        /// them in AN, BN, CN order.
        /// </summary>
        private const string MeasurementSystemName_VoltageAN = "Voltage Phases AN";
        private const string MeasurementSystemName_VoltageBN = "Voltage Phases BN";
        private const string MeasurementSystemName_VoltageCN = "Voltage Phases CN";

        /// <summary>
        /// Per-phase current inputs. OverCurrent is the only template that reads them.
        /// </summary>
        private const string MeasurementSystemName_CurrentA = "Current Phase A";
        private const string MeasurementSystemName_CurrentB = "Current Phase B";
        private const string MeasurementSystemName_CurrentC = "Current Phase C";
        /// <summary>
        /// Sole input of the BreakerTripStatus template, compared as a digital value against 0.
        /// </summary>
        private const string MeasurementSystemName_BreakerTrip = "Breaker Trip Unit Status";
        /// <summary>
        /// Sole input of the CommLossAlarm template. The communication-loss rule watches this
        /// measurement rather than an electrical quantity.
        /// </summary>
        private const string MeasurementSystemName_DeviceType = "Device Type";

        /// <summary>
        /// Outputs of OverCurrent, one per phase, added in the same A, B, C order as its current
        /// inputs.
        /// </summary>
        private const string MeasurementSystemName_Overcurrent_A_Alarm = "Over Current A Alarm";
        private const string MeasurementSystemName_Overcurrent_B_Alarm = "Over Current B Alarm";
        private const string MeasurementSystemName_Overcurrent_C_Alarm = "Over Current C Alarm";

        /// <summary>
        /// Outputs of OverVoltLL, added in the same AB, BC, CA order as its voltage inputs. The
        /// under-voltage trio below does the same job for UnderVoltLL.
        /// </summary>
        private const string MeasurementSystemName_OvervoltageABAlarm = "Over Voltage A-B Alarm";
        private const string MeasurementSystemName_OvervoltageBCAlarm = "Over Voltage B-C Alarm";
        private const string MeasurementSystemName_OvervoltageCAAlarm = "Over Voltage C-A Alarm";

        private const string MeasurementSystemName_UnderVoltageABAlarm = "Under Voltage A-B Alarm";
        private const string MeasurementSystemName_UnderVoltageBCAlarm = "Under Voltage B-C Alarm";
        private const string MeasurementSystemName_UnderVoltageCAAlarm = "Under Voltage C-A Alarm";

        /// <summary>
        /// Line-to-neutral over-voltage outputs for OverVoltLN. The under-voltage trio after them
        /// belongs to UnderVoltLN, and both sets follow AN, BN, CN order.
        /// </summary>
        private const string MeasurementSystemName_OvervoltageANAlarm = "Over Voltage A-N Alarm";
        private const string MeasurementSystemName_OvervoltageBNAlarm = "Over Voltage B-N Alarm";
        private const string MeasurementSystemName_OvervoltageCNAlarm = "Over Voltage C-N Alarm";

        private const string MeasurementSystemName_UnderVoltageANAlarm = "Under Voltage A-N Alarm";
        private const string MeasurementSystemName_UnderVoltageBNAlarm = "Under Voltage B-N Alarm";
        private const string MeasurementSystemName_UnderVoltageCNAlarm = "Under Voltage C-N Alarm";

        /// <summary>
        /// Single output of CommLossAlarm, paired with the Device Type input.
        /// </summary>
        private const string MeasurementSystemName_CommunicationLossAlarm = "Communication Loss Alarm";

        /// <summary>
        /// Single output of BreakerTripStatus, paired with the breaker trip unit status input.
        /// </summary>
        private const string MeasurementSystemName_BreakerTripAlarm = "Breaker Trip Alarm";

        /// <summary>
        /// Guards only the creation of _instance. Access to the template cache uses the separate
        /// per-instance templateMapLock.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Null until Instance is first read. Nothing in this class resets it afterwards, so every
        /// later read returns the same factory and therefore the same cache.
        /// </summary>
        private static AlarmRuleTemplateFactory _instance;
        /// <summary>
        /// Lazily created singleton using double-checked locking. The outer test and the locked
        /// retest together make sure only one factory is ever stored.
        /// </summary>
        public static AlarmRuleTemplateFactory Instance
        {
            get
            {
                // Unlocked test first, so once the factory exists each read costs only a field
                // check and no lock.
                if (_instance == null)
                {
                    // Two threads can both see null above, so creation is serialized here.
                    lock (instanceLock)
                    {
                        // Retest under the lock. A thread that waited while another created the
                        // factory finds it set and skips construction, so a second cache is never
                        // created.
                        if (_instance == null)
                        {
                            _instance = new AlarmRuleTemplateFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Cache of built catalogues. The outer key is CultureInfo.Name and the inner key is the
        /// template id. Entries are added only by PopulateTemplateList and never removed, so each
        /// culture name is built at most once per factory. Distinct names are separate entries even
        /// when their strings would match. Read and written only while templateMapLock is held.
        /// </summary>
        private Dictionary<string, Dictionary<string, AlarmRuleTemplate>> localizedTemplateMap = new Dictionary<string, Dictionary<string, AlarmRuleTemplate>>();

        /// <summary>
        /// Serializes lookups and catalogue builds together, so a reader never sees a dictionary
        /// that PopulateTemplateList is still filling.
        /// </summary>
        private readonly object templateMapLock = new object();

        /// <summary>
        /// Private, so Instance is the only way to obtain a factory and all callers share one
        /// cache.
        /// </summary>
        private AlarmRuleTemplateFactory() // ensure singleton instance
        {
        }

        /// <summary>
        /// Gets an alarm rule template from this factory.
        /// </summary>
        /// <param name="templateId">The id of the template that you want to get.</param>
        public AlarmRuleTemplate GetAlarmRuleTemplate(string templateId)
        {
            // Uses the calling thread's UI culture. The same id can therefore return templates
            // with different localized text on threads set to different cultures, each taken from
            // that culture's cached catalogue.
            return GetAlarmRuleTemplate(templateId, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Gets an alarm rule template from this factory.
        /// </summary>
        /// <param name="templateId">The id of the template that you want to get.</param>
        /// <param name="cultureInfo">The culture info to use when supplying strings for the template.</param>
        public AlarmRuleTemplate GetAlarmRuleTemplate(string templateId, CultureInfo cultureInfo)
        {
            // The check, build and read all run under one lock. The first request for a new
            // culture blocks every other lookup, for any culture, until all of that culture's
            // templates are built.
            lock (templateMapLock)
            {
                // A null cultureInfo fails here with a NullReferenceException when Name is read,
                // before anything is cached.
                if (!localizedTemplateMap.ContainsKey(cultureInfo.Name))
                {
                    // Runs only on the first request for this culture name. Later requests reuse
                    // the dictionary it stored.
                    PopulateTemplateList(cultureInfo);
                }
                // A null id becomes an empty string because Dictionary rejects null keys with
                // ArgumentNullException. No template has an empty id, so a null or unknown id
                // leaves template at its default value, which is returned instead of throwing.
                localizedTemplateMap[cultureInfo.Name].TryGetValue(templateId ?? string.Empty, out var template);
                return template;
            }
        }

        /// <summary>
        /// Gets the list of alarm rule templates that this factory supports.
        /// </summary>
        /// <param name="cultureInfo">The cultureInfo to use when supplying strings for the text.</param>
        public IList<AlarmRuleTemplate> GetAlarmRuleTemplates(CultureInfo cultureInfo)
        {
            // Same lazy build as the single-template lookup. Both paths share the cache, so
            // whichever runs first for a culture builds it.
            lock (templateMapLock)
            {
                if (!localizedTemplateMap.ContainsKey(cultureInfo.Name))
                {
                    PopulateTemplateList(cultureInfo);
                }
                // ToList copies the values into a new list on every call, so callers can add or
                // remove entries without changing the cached dictionary. Each cached catalogue
                // holds 24 templates. Their order follows Dictionary enumeration, which the
                // Dictionary contract does not promise to match insertion order.
                return localizedTemplateMap[cultureInfo.Name].Values.ToList();
            }
        }

        /// <summary>
        /// Builds one culture's catalogue. Both callers invoke it with templateMapLock held, which
        /// it relies on because it writes localizedTemplateMap.
        /// </summary>
        private void PopulateTemplateList(CultureInfo cultureInfo)
        {
            // Both thread cultures are saved so the finally block can restore exactly what the
            // caller had.
            var originalCulture = Thread.CurrentThread.CurrentCulture;
            var originalUiCulture = Thread.CurrentThread.CurrentUICulture;

            // While these are set, lookups that depend on the thread's culture, such as the
            // SoftwareAlarms_Core strings read by the group builders, follow the requested culture
            // instead of the caller's.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            var locTemplateList = new Dictionary<string, AlarmRuleTemplate>();
            // The dictionary goes into the map before it is filled. If a builder throws, the
            // partly filled dictionary stays cached under this culture name, and later calls find
            // the key and do not rebuild it.
            localizedTemplateMap[cultureInfo.Name] = locTemplateList;
            try
            {
                // The group builders run in this order and all add to one dictionary keyed by
                // template id. A repeated id in any group would throw ArgumentException and stop
                // the build at that template. The ids are currently distinct: 4 power quality, 1
                // current monitor, 1 protection, 2 demand, 10 energy management, 1 diagnostic and
                // 5 user-defined, 24 in all.
                AddPowerQualityTemplates(locTemplateList);
                AddCurrentMonitorTemplates(locTemplateList);
                AddProtectionTemplates(locTemplateList);
                AddDemandTemplates(locTemplateList);
                AddEnergyManagementTemplates(locTemplateList);
                AddDiagnosticTemplates(locTemplateList);
                AddUserDefinedTemplates(locTemplateList);
            }
            finally
            {
                // Runs on success and on exceptions alike, so the calling thread never keeps the
                // culture used for the build.
                Thread.CurrentThread.CurrentCulture = originalCulture;
                Thread.CurrentThread.CurrentUICulture = originalUiCulture;
            }
        }

        /// <summary>
        /// Add Diagnostic group templates.
        /// </summary>
        private void AddDiagnosticTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // The localized group label is read under the culture set by PopulateTemplateList. The
            // groupKey below is a literal and is the same in every culture's catalogue, unlike the
            // display name.
            var groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_Diagnostic;
            var groupKey = "Diagnostic";

            // Communication-loss rule using a CommunicationStatus set point. Pickup uses Equal
            // against 0 with a 60-second delay; dropout uses NotEqual against 0 with no delay. Its
            // priority of 192 matches BreakerTripStatus and is above the 100 used by most
            // templates. Extreme logging is off, as in every template that compares against 0.
            // UpdateDataRollupInterval is not set, so it keeps whatever AlarmRuleTemplate assigns
            // it.
            var template = new AlarmRuleTemplate
            {
                Id = "CommLossAlarm",
                AlarmDefinitionClassificationType = "ALM_COMMLOSS",
                Name = SoftwareAlarms_Core.SAC_FilterName_CommLoss_Default,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_CommLoss_Default,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                UpdateInterval = 30,
                UpdateDataInputMode = DataInputMode.Realtime,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.CommunicationStatus,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_CommunicationStatus,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Loss,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Ok,
                    Priority = 192,
                    PickupEvaluationMode = SetPointEvaluationMode.Equal,
                    PickUpThreshhold = 0,
                    PickUpDelaySeconds = 60,
                    DropOutEvaluationMode = SetPointEvaluationMode.NotEqual,
                    DropOutThreshhold = 0,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = false
                }
            };
            // Device Type is the only input, and the one output that follows is the only output.
            template.MeasurementNames.Add(MeasurementSystemName_DeviceType);
            template.OutputMeasurementNames.Add(MeasurementSystemName_CommunicationLossAlarm);

            // Dictionary.Add throws on a repeated key. CommLossAlarm is the only id the Diagnostic
            // group adds.
            locTemplateList.Add(template.Id, template);
        }

        /// <summary>
        /// Add PowerQuality group templates.
        /// </summary>
        private void AddPowerQualityTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // The four power-quality templates share the same settings: fixed set point, update
            // interval 60, realtime raw input, 300-second pickup and dropout delays, priority 100,
            // extreme logging on and Disable_OverUnderModes true. They differ only in the phases
            // read (line-to-line or line-to-neutral) and in the comparison direction.
            var groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_PowerQuality;
            var groupKey = "Power Quality";

            // Line-to-line (LL) Over Voltage Fixed
            var template = new AlarmRuleTemplate
            {
                Id = "OverVoltLL",
                AlarmDefinitionClassificationType = "ALM_OVER_VOLTAGE",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_OverVoltageLL,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_OverVoltageLL,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                Disable_OverUnderModes  = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_OverVoltage,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 300,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 300,
                    ExtremeLogEnabled = true
                }
            };
            // The over-voltage set point above picks up on GreaterThan and drops out on
            // LesserThan, with both delays at 300 (five minutes, in the unit their names give).
            // Both thresholds are NaN, so the template carries no numeric limit of its own. In C#,
            // every ordered comparison against NaN is false.
            template.MeasurementNames.Add(MeasurementSystemName_VoltageAB);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageBC);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageCA);
            // One output per input, added in the same AB, BC, CA order as the voltages above.
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageABAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageBCAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageCAAlarm);

            // OverVoltLL is marked common. UnderVoltLL, built next, is not, though it is otherwise
            // built the same way with the comparisons reversed.
            locTemplateList.Add(template.Id, template);

            // Line-to-line (LL) Under Voltage Fixed
            template = new AlarmRuleTemplate
            {
                Id = "UnderVoltLL",
                AlarmDefinitionClassificationType = "ALM_UNDER_VOLTAGE",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_UnderVoltageLL,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_UnderVoltageLL,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes  = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_UnderVoltage,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.LesserThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 300,
                    DropOutEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 300,
                    ExtremeLogEnabled = true
                }
            };
            // Under-voltage reverses the over-voltage pair: pickup LesserThan and dropout
            // GreaterThan, with the same NaN thresholds and 300 delays. The inputs are still the
            // line-to-line voltages; only the outputs change.
            template.MeasurementNames.Add(MeasurementSystemName_VoltageAB);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageBC);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageCA);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageABAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageBCAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageCAAlarm);

            // ALM_OVER_VOLTAGE and ALM_UNDER_VOLTAGE are each used by two templates in this group,
            // one line-to-line and one line-to-neutral.
            locTemplateList.Add(template.Id, template);

            // Line-to-neutral (LN) Over Voltage Fixed
            template = new AlarmRuleTemplate
            {
                Id = "OverVoltLN",
                AlarmDefinitionClassificationType = "ALM_OVER_VOLTAGE",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_OverVoltageLN,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_OverVoltageLN,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                Disable_OverUnderModes = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_OverVoltage,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 300,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 300,
                    ExtremeLogEnabled = true
                }
            };
            // Line-to-neutral version of OverVoltLL, with identical set-point settings and common
            // flag, reading AN, BN and CN instead.
            template.MeasurementNames.Add(MeasurementSystemName_VoltageAN);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageBN);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageCN);
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageANAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageBNAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_OvervoltageCNAlarm);

            // OverVoltLN is the second common power-quality template. Neither under-voltage
            // template is common.
            locTemplateList.Add(template.Id, template);

            // Line-to-neutral (LN) Under Voltage Fixed
            template = new AlarmRuleTemplate
            {
                Id = "UnderVoltLN",
                AlarmDefinitionClassificationType = "ALM_UNDER_VOLTAGE",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_UnderVoltageLN,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_UnderVoltageLN,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_UnderVoltage,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.LesserThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 300,
                    DropOutEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 300,
                    ExtremeLogEnabled = true
                }
            };
            // Same under-voltage set point as UnderVoltLL, applied to the line-to-neutral voltages
            // with matching AN, BN, CN outputs.
            template.MeasurementNames.Add(MeasurementSystemName_VoltageAN);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageBN);
            template.MeasurementNames.Add(MeasurementSystemName_VoltageCN);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageANAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageBNAlarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_UnderVoltageCNAlarm);

            locTemplateList.Add(template.Id, template);
        }

        /// <summary>
        /// Add CurrentMonitor group templates.
        /// </summary>
        private void AddCurrentMonitorTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // This group holds a single template.
            var groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_CurrentMonitor;
            var groupKey = "Current Monitor";

            // Over-current uses shorter timing than the voltage templates: update interval 30
            // instead of 60, and pickup and dropout delays of 60 instead of 300. Its priority of
            // 128 lies between the 100 and 192 used elsewhere. The thresholds stay NaN, and the
            // template is not common.
            var template = new AlarmRuleTemplate
            {
                Id = "OverCurrent",
                AlarmDefinitionClassificationType = "ALM_OVER_CURRENT",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_OverCurrent,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_OverCurrent,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = true,
                UpdateInterval = 30,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_OverCurrent,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 128,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 60,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 60,
                    ExtremeLogEnabled = true
                }
            };
            // Reads the three phase currents and writes one alarm per phase, both lists in A, B, C
            // order.
            template.MeasurementNames.Add(MeasurementSystemName_CurrentA);
            template.MeasurementNames.Add(MeasurementSystemName_CurrentB);
            template.MeasurementNames.Add(MeasurementSystemName_CurrentC);
            template.OutputMeasurementNames.Add(MeasurementSystemName_Overcurrent_A_Alarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_Overcurrent_B_Alarm);
            template.OutputMeasurementNames.Add(MeasurementSystemName_Overcurrent_C_Alarm);

            locTemplateList.Add(template.Id, template);
        }

        /// <summary>
        /// Add Protection group templates.
        /// </summary>
        private void AddProtectionTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            var groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_Protection;
            var groupKey = "Protection";

            // Digital breaker-trip rule. Pickup uses NotEqual against 0 and dropout uses Equal
            // against 0, both with no delay, which is the inverse of the communication-loss
            // comparison. Its update interval of 10 is the shortest in the catalogue.
            // Disable_OverUnderModes is not set here.
            var template = new AlarmRuleTemplate
            {
                Id = "BreakerTripStatus",
                AlarmDefinitionClassificationType = "ALM_PROTECTION",
                Name = SoftwareAlarms_Core.SAC_FilterName_Digital_BreakerStatusTripped,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Digital_BreakerStatusTripped,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                UpdateInterval = 10,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.DigitalSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_BreakerStatus,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Tripped,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Ok,
                    Priority = 192,
                    PickupEvaluationMode = SetPointEvaluationMode.NotEqual,
                    PickUpThreshhold = 0,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.Equal,
                    DropOutThreshhold = 0,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = false
                }
            };
            // One input and one output, paired like the diagnostic template.
            template.MeasurementNames.Add(MeasurementSystemName_BreakerTrip);
            template.OutputMeasurementNames.Add(MeasurementSystemName_BreakerTripAlarm);

            locTemplateList.Add(template.Id, template);

        }

        /// <summary>
        /// Add Demand group templates.
        /// </summary>
        private void AddDemandTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // Demand templates read one measurement as a precomputed aggregate and, unlike the
            // power-quality, current and protection groups, add no OutputMeasurementNames.
            // Disable_OverUnderModes is set to false explicitly.
            string groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_Demand;
            var groupKey = "Demand";

            // Fixed demand template with hourly rollup, update interval 1800, NaN thresholds and
            // zero pickup and dropout delays.
            var template = new AlarmRuleTemplate
            {
                Id = "DemandElectricityFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_DEMAND",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Demand_Electricity,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Demand_Electricity,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Demand_OverElectricity,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // Measurement names in this and the energy group are written as literals rather than
            // through the constants at the top. The relative demand template below reads the same
            // string, so the two must be kept in step by hand.
            template.MeasurementNames.Add("Active Power Sliding Window Demand Delivered-Received");
            locTemplateList.Add(template.Id, template);

            // The relative demand template differs from the fixed one in more than its mode. It
            // uses raw rollup instead of hourly and update interval 900 instead of 1800, it shares
            // the ALM_ENERGYMGMT_ELECTRICITY classification with the electricity consumption
            // templates, and it is common.
            template = new AlarmRuleTemplate
            {
                Id = "DemandElectricityRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_ELECTRICITY",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Demand_Electricity,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Demand_Electricity,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                Disable_OverUnderModes = false,
                UpdateInterval = 900,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Demand_OverElectricity,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan, 
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "MaxIn30Days",
                    RelativeCompareToMatchedDimensions = new string[] { },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Max,
                    RelativeComparisonMethodMultiplier = 1.0,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Days,
                    RelativeComparisonRangeValue = 30
                }
            };
            // Its relative settings stand as written: configuration "MaxIn30Days", Max
            // aggregation, multiplier 1.0 and a range of 30 Days. The compare-to dimension list is
            // empty rather than null. It is the only template using Max; every other relative
            // template uses Average with multiplier 2.66.
            template.MeasurementNames.Add("Active Power Sliding Window Demand Delivered-Received");
            locTemplateList.Add(template.Id, template);

        }

        /// <summary>
        /// Add EnergyManagement group templates.
        /// </summary>
        private void AddEnergyManagementTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // Ten templates: a fixed one and a relative one for each of air, gas, water,
            // electricity and steam. All ten use hourly rollup of precomputed aggregates, update
            // interval 1800, zero delays, priority 100, NaN thresholds and extreme logging. None
            // adds output measurement names.
            string groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_EnergyManagement;
            // Written without a space, unlike the other multi-word group keys such as "Power
            // Quality" and "User Defined". Code that matches on group keys must use this exact
            // string.
            var groupKey = "EnergyManagement";

            // Fixed template for Air consumption.

            var template = new AlarmRuleTemplate
            {
                Id = "ConsumptionAirFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_AIR",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Consumption_Air,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Air,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverAir,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // The fixed air template reads only the air volume measurement. The relative air
            // template that follows reads the same name.
            template.MeasurementNames.Add("Air Volume (m^3)");
            locTemplateList.Add(template.Id, template);

            // Relative template for Air consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionAirRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_AIR",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Consumption_Air,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Consumption_Air,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverAir,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "StDevHighDowHr",
                    RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Months,
                    RelativeComparisonRangeValue = 6
                }
            };
            // The five relative consumption templates share these relative settings: configuration
            // "StDevHighDowHr", matched dimensions "Hour of Day" and "Day of Week", Average
            // aggregation, multiplier 2.66 and a range of 6 Months. Each template builds its own
            // set point, so changing the values for one resource leaves the others as they are.
            template.MeasurementNames.Add("Air Volume (m^3)");
            locTemplateList.Add(template.Id, template);

            // Fixed template for Gas consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionGasFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_GAS",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Consumption_Gas,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Gas,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverGas,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // Both gas templates read "Gas Volume (Cubic Meters)" and share the ALM_ENERGYMGMT_GAS
            // classification, following the same fixed and relative pairing as air.
            template.MeasurementNames.Add("Gas Volume (Cubic Meters)");
            locTemplateList.Add(template.Id, template);

            // Relative template for Gas consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionGasRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_GAS",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Consumption_Gas,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Consumption_Gas,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverGas,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "StDevHighDowHr",
                    RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Months,
                    RelativeComparisonRangeValue = 6
                }
            };
            // Relative gas settings repeat the air ones exactly, differing only in labels,
            // classification and measurement name.
            template.MeasurementNames.Add("Gas Volume (Cubic Meters)");
            locTemplateList.Add(template.Id, template);

            // Fixed template for Water consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionWaterFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_WATER",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Consumption_Water,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Water,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverWater,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // The water templates read "Water Volume (L)". The unit in that name differs from the
            // cubic-metre units in the air, gas and steam names.
            template.MeasurementNames.Add("Water Volume (L)");
            locTemplateList.Add(template.Id, template);

            // Relative template for Water consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionWaterRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_WATER",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Consumption_Water,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Consumption_Water,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverWater,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "StDevHighDowHr",
                    RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Months,
                    RelativeComparisonRangeValue = 6
                }
            };
            // The relative water template closes the volume-based templates. The electricity pair
            // that follows reads an energy measurement instead.
            template.MeasurementNames.Add("Water Volume (L)");
            locTemplateList.Add(template.Id, template);

            /************************************************************
             *              VOLUME TEMPLATES COMPLETE
             ************************************************************/

            // Fixed template for Electricity consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionElectricityFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_ELECTRICITY",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Consumption_Electricity,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Electricity,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverElectricity,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // The fixed electricity template reads "Active Energy Delivered" rather than a volume,
            // and it is not common.
            template.MeasurementNames.Add("Active Energy Delivered");
            locTemplateList.Add(template.Id, template);

            // Relative template for Electricity consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionElectricityRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_ELECTRICITY",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Consumption_Electricity,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Consumption_Electricity,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverElectricity,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "StDevHighDowHr",
                    RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Months,
                    RelativeComparisonRangeValue = 6
                }
            };
            // Of the ten energy-management templates, only this relative electricity one is marked
            // common.
            template.MeasurementNames.Add("Active Energy Delivered");
            locTemplateList.Add(template.Id, template);

            // Fixed template for Steam consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionSteamFixed",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_STEAM",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Fixed_Consumption_Steam,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Steam,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverSteam,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };
            // Both steam templates read "Steam Volume (m^3)" under the ALM_ENERGYMGMT_STEAM
            // classification.
            template.MeasurementNames.Add("Steam Volume (m^3)");
            locTemplateList.Add(template.Id, template);

            // Relative template for Steam consumption.
            template = new AlarmRuleTemplate
            {
                Id = "ConsumptionSteamRelative",
                AlarmDefinitionClassificationType = "ALM_ENERGYMGMT_STEAM",
                Name = SoftwareAlarms_Core.SAC_FilterName_EnergyManagement_Relative_Consumption_Steam,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_EnergyManagement_Relative_Consumption_Steam,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                Disable_OverUnderModes = false,
                UpdateInterval = 1800,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Hour,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = SoftwareAlarms_Core.SAC_AlarmEffect_Consumption_OverSteam,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true,
                    RelativeConfigurationTemplate = "StDevHighDowHr",
                    RelativeCompareToMatchedDimensions = new[] { "Hour of Day", "Day of Week" },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Months,
                    RelativeComparisonRangeValue = 6
                }
            };
            // The relative steam template repeats the shared relative settings and is the last
            // template in this group.
            template.MeasurementNames.Add("Steam Volume (m^3)");
            locTemplateList.Add(template.Id, template);
        }

        /// <summary>
        /// Add UserDefined group templates.
        /// </summary>
        private void AddUserDefinedTemplates(Dictionary<string, AlarmRuleTemplate> locTemplateList)
        {
            // All five user-defined templates set IsGenericTemplate to true, set no
            // AlarmDefinitionClassificationType, use an empty AlarmEffectLabel and add no input or
            // output measurement names.
            string groupDisplayName = SoftwareAlarms_Core.SAC_Grouping_UserDefined;
            var groupKey = "User Defined";

            // Declared once and reassigned for each of the five templates below.
            AlarmRuleTemplate template;

            // Fixed template for analog alarm.
            template = new AlarmRuleTemplate
            {
                Id = "AnalogAlarm",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_Custom,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_Custom,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                IsGenericTemplate = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = string.Empty,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 60,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 60,
                    ExtremeLogEnabled = true
                }
            };

            // AnalogAlarm is a common realtime fixed set point with 60-second pickup and dropout
            // delays, using the same GreaterThan and LesserThan directions as the over-voltage
            // templates.
            locTemplateList.Add(template.Id, template);

            // Fixed template for datalog alarm.
            template = new AlarmRuleTemplate
            {
                Id = "AnalogDatalogAlarm",
                Name = SoftwareAlarms_Core.SAC_FilterName_Fixed_Datalog_Custom,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Fixed_Datalog_Custom,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                IsGenericTemplate = true,
                UpdateInterval = 900,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.FixedSetPoint,
                    AlarmEffectLabel = string.Empty,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpThreshhold = double.NaN,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutThreshhold = double.NaN,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = true
                }
            };

            // AnalogDatalogAlarm switches to precomputed aggregate input with update interval 900
            // and zero delays. It is not common.
            locTemplateList.Add(template.Id, template);

            // Relative datalog template with configuration "StDevHigh" and no matched dimensions,
            // using Average with multiplier 2.66 over 30 Days. Compared with the energy relative
            // templates, it drops the hour and day dimensions and shortens the range from 6 Months
            // to 30 Days. Its initializer lists the set-point properties in a different order,
            // which does not change the values assigned.
            template = new AlarmRuleTemplate
            {
                Id = "AnalogRelativeDatalogAlarm",
                Name = SoftwareAlarms_Core.SAC_FilterName_Relative_Datalog_Custom,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Relative_Datalog_Custom,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = true,
                IsGenericTemplate = true,
                UpdateInterval = 900,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.RelativeSetPoint,
                    AlarmEffectLabel = string.Empty,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    ExtremeLogEnabled = true,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    PickUpDelaySeconds = 0,
                    PickUpThreshhold = double.NaN,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    DropOutDelaySeconds = 0,
                    DropOutThreshhold = double.NaN,
                    Priority = 100,

                    RelativeConfigurationTemplate = "StDevHigh",
                    RelativeCompareToMatchedDimensions = new string[] { },
                    RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average,
                    RelativeComparisonMethodMultiplier = 2.66,
                    RelativeComparisonRangeInterval = RelativeComparisonInterval.Days,
                    RelativeComparisonRangeValue = 30
                }
            };
            // AnalogRelativeDatalogAlarm is the second common user-defined template, after
            // AnalogAlarm.
            locTemplateList.Add(template.Id, template);

            // Fixed template for digital alarm.
            template = new AlarmRuleTemplate
            {
                Id = "DigitalAlarm",
                Name = SoftwareAlarms_Core.SAC_FilterName_Digital_Custom,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Digital_Custom,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                IsGenericTemplate = true,
                UpdateInterval = 60,
                UpdateDataInputMode = DataInputMode.Realtime,
                UpdateDataRollupInterval = DataInputRollupInterval.Raw,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.DigitalSetPoint,
                    AlarmEffectLabel = string.Empty,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.NotEqual,
                    PickUpThreshhold = 0,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.Equal,
                    DropOutThreshhold = 0,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = false
                }
            };

            // DigitalAlarm uses the breaker-trip comparisons: pickup NotEqual 0, dropout Equal 0
            // and no delays. It differs in using priority 100 instead of 192 and update interval
            // 60.
            locTemplateList.Add(template.Id, template);

            // Fixed template for digital datalog alarm.
            template = new AlarmRuleTemplate
            {
                Id = "DigitalDatalogAlarm",
                Name = SoftwareAlarms_Core.SAC_FilterName_Digital_Datalog_Custom,
                Description = SoftwareAlarms_Core.SAC_FilterDescription_Digital_Datalog_Custom,
                GroupKey = groupKey,
                GroupDisplayName = groupDisplayName,
                IsCommonTemplate = false,
                IsGenericTemplate = true,
                UpdateInterval = 900,
                UpdateDataInputMode = DataInputMode.PreComputedAggregate,
                SetPoint = new AlarmRuleSetPoint
                {
                    Mode = SetPointMode.DigitalSetPoint,
                    AlarmEffectLabel = string.Empty,
                    AlarmActiveConditionLabel = SoftwareAlarms_Core.SAC_Active_On,
                    AlarmInactiveConditionLabel = SoftwareAlarms_Core.SAC_Active_Off,
                    Priority = 100,
                    PickupEvaluationMode = SetPointEvaluationMode.NotEqual,
                    PickUpThreshhold = 0,
                    PickUpDelaySeconds = 0,
                    DropOutEvaluationMode = SetPointEvaluationMode.Equal,
                    DropOutThreshhold = 0,
                    DropOutDelaySeconds = 0,
                    ExtremeLogEnabled = false
                }
            };

            // DigitalDatalogAlarm is the datalog variant of DigitalAlarm, with precomputed
            // aggregate input and update interval 900. Like CommLossAlarm, it leaves
            // UpdateDataRollupInterval at whatever AlarmRuleTemplate assigns it.
            locTemplateList.Add(template.Id, template);

        }
    }
}
