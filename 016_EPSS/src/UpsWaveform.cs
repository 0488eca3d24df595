/*
 * Collects the waveforms of one source. It takes either the starts listed in each selected entry
 * or the most recent N starts, and adds reference waveforms read from the first reference entry.
 * GetWaveforms copies its parameters into fields that the private helpers read, so those helpers
 * only make sense within that call. Every waveform returned has its SourceIdentifier overwritten
 * with the requested source id.
 */
using System.Collections.Generic;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
   public class UpsWaveform
   {
      private List<SerializableKeyValuePair<int, List<string>>> _referenceWaveforms;
      private List<SerializableKeyValuePair<int, List<string>>> _selectedWaveforms;
      private int _sourceId;
      private bool _useSelectedWaveforms;
      private int? _numberOfWaveforms;

      public UpsWaveform()
      {
      }

      /// <summary>
      /// With useSelectedWaveforms false and numberOfWaveforms null, the result holds only
      /// reference waveforms.
      /// </summary>
      public IList<Waveform> GetWaveforms(int sourceId, List<SerializableKeyValuePair<int, List<string>>> selectedWaveforms, List<SerializableKeyValuePair<int, List<string>>> referenceWaveforms, bool useSelectedWaveforms, int? numberOfWaveforms)
      {
         _sourceId = sourceId;
         _selectedWaveforms = selectedWaveforms;
         _referenceWaveforms = referenceWaveforms;
         _useSelectedWaveforms = useSelectedWaveforms;
         _numberOfWaveforms = numberOfWaveforms;

         var allWaveforms = new List<Waveform>();

         allWaveforms.AddRange(_useSelectedWaveforms ? GetWaveformsForSelectedStarts() : GetWaveformsForLastStarts());

         return allWaveforms;
      }

      /// <summary>
      /// Only each entry's string list is used; its integer key is ignored. Reference waveforms are
      /// loaded again for every entry and appended after that entry's starts. With two selected
      /// entries and one reference start, the result therefore holds the reference twice.
      /// </summary>
      private IEnumerable<Waveform> GetWaveformsForSelectedStarts()
      {
         List<Waveform> waveforms = new List<Waveform>();

         foreach (SerializableKeyValuePair<int, List<string>> selectedWaveform in _selectedWaveforms)
         {
            List<Waveform> selectedWaveforms = new List<Waveform>();

            selectedWaveforms.AddRange(WaveformDataHelper.GetWaveformsForSelectedStarts(selectedWaveform.Value, false));
            selectedWaveforms.AddRange(GetReferenceWaveforms());

            selectedWaveforms.ForEach(w => w.SourceIdentifier = _sourceId);

            waveforms.AddRange(selectedWaveforms);
         }

         return waveforms;
      }

      private IEnumerable<Waveform> GetWaveformsForLastStarts()
      {
         List<Waveform> waveforms = new List<Waveform>();

         if (_numberOfWaveforms.HasValue)
         {
            waveforms.AddRange(WaveformDataHelper.GetWaveformsForLastNStarts(_sourceId, _numberOfWaveforms.Value));
         }

         waveforms.AddRange(GetReferenceWaveforms());
            
         waveforms.ForEach(w => w.SourceIdentifier = _sourceId);

         return waveforms;
      }

      /// <summary>
      /// Only the first reference entry counts. An empty list, or a first entry whose value is null
      /// or empty, yields no waveforms. These are loaded with the flag true, where selected starts
      /// use false.
      /// </summary>
      private IEnumerable<Waveform> GetReferenceWaveforms()
      {
         List<Waveform> waveforms = new List<Waveform>();

         if (_referenceWaveforms.Count > 0)
         {
            SerializableKeyValuePair<int, List<string>> referenceWaveform = _referenceWaveforms[0];
            if (referenceWaveform.Value != null && referenceWaveform.Value.Count > 0)
            {
               waveforms = WaveformDataHelper.GetWaveformsForSelectedStarts(referenceWaveform.Value, true);
            }
         }

         return waveforms;
      }
   }
}
