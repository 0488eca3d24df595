/*
 * Collects waveforms for a list of generators from one of two sources, chosen by the start
 * argument: explicitly selected start waveforms, or each generator's most recent starts. Both
 * paths skip generators that the group argument excludes. Both also append any reference waveforms
 * chosen for that generator and stamp every resulting waveform with the generator's logical source
 * ID. Loading itself is left to WaveformDataHelper.
 */
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using ValreNex.Waveforms;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{

	public class GeneratorWaveform
	{
		private readonly GeneratorStartArgument _generatorStartArgument;

		public GeneratorWaveform(GeneratorStartArgument generatorStartArgument)
		{
			_generatorStartArgument = generatorStartArgument;
		}

		public IList<Waveform> GetWaveforms(IList<Generator> generators)
		{
			var waveforms = new List<Waveform>();
			// UseSelectedStarts picks exactly one path; the two are never combined.
			if (_generatorStartArgument.UseSelectedStarts)
			{
				waveforms.AddRange(GetWaveformsForSelectedStarts(generators));
			}
			else
			{
				waveforms.AddRange(GetWaveformsForLastStarts(generators));
			}
			return waveforms;
		}

		private IEnumerable<Waveform> GetWaveformsForLastStarts(IEnumerable<Generator> generators)
		{
			var waveforms = new List<Waveform>();
			foreach (Generator generator in generators)
			{
				waveforms.AddRange(GetWaveformsForLastStarts(generator, _generatorStartArgument.NumberOfStarts));
			}
			return waveforms;
		}

		private IEnumerable<Waveform> GetWaveformsForSelectedStarts(IEnumerable<Generator> generators)
		{
			var waveformContainers = new List<Waveform>();
			// Each entry keys a generator logical source ID to its selected start ID strings; an
			// entry whose generator is missing from the list or excluded adds nothing.
			foreach (SerializableKeyValuePair<int, List<string>> selectedStart in _generatorStartArgument.SelectedStartWaveforms)
			{
				// SingleOrDefault throws if two generators share a logical source ID.
				Generator gen = generators.SingleOrDefault(generator => generator.LogicalSourceID == selectedStart.Key);
				if (gen != null && !_generatorStartArgument.GroupArgument.IsGeneratorExcluded(gen.LogicalSourceID))
				{
					var genWaveForms = new List<Waveform>();
					
					genWaveForms.AddRange(WaveformDataHelper.GetWaveformsForSelectedStarts(selectedStart.Value, false));
					genWaveForms.AddRange(GetReferenceWaveforms(gen));
					
					genWaveForms.ForEach(w => w.SourceIdentifier = gen.LogicalSourceID);
					waveformContainers.AddRange(genWaveForms);
				}
			}
			return waveformContainers;
		}

		private IEnumerable<Waveform> GetWaveformsForLastStarts(Generator gen, int numberOfStarts)
		{
			if (gen == null)
			{
				throw new System.ArgumentNullException("gen");
			}
			
			var result = new List<Waveform>();
			
			// Generators without battery health support give an empty list here, while the
			// selected-starts path does not look at this flag.
			if (_generatorStartArgument.GroupArgument.IsGeneratorExcluded(gen.LogicalSourceID) ||
				!gen.SupportBatteryHealth)
			{
				return result;
			}
			
			result.AddRange(WaveformDataHelper.GetWaveformsForLastNStarts(gen, numberOfStarts));
			result.AddRange(GetReferenceWaveforms(gen));
			result.ForEach(w => w.SourceIdentifier = gen.LogicalSourceID);
			
			return result;
		}

		private IEnumerable<Waveform> GetReferenceWaveforms(Generator gen)
		{
			var waveformContainers = new List<Waveform>();
			// SingleOrDefault throws if more than one reference entry has this generator's ID.
			SerializableKeyValuePair<int, List<string>> referenceWaveform =
				_generatorStartArgument.SelectedReferenceWaveforms.SingleOrDefault(
					refPair => refPair.Key == gen.LogicalSourceID);
			// Reference waveforms are loaded with the reference flag set; a missing or empty ID
			// list gives an empty result.
			if (referenceWaveform.Value != null && referenceWaveform.Value.Count > 0)
			{
				waveformContainers = WaveformDataHelper.GetWaveformsForSelectedStarts(referenceWaveform.Value, true);
			}
			return waveformContainers;
		}
	}
}
