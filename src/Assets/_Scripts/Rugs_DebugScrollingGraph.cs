/*
 * Keeps a scrolling history of one or more float series for a debug graph, each series a
 * fixed-length buffer with its newest value at the end. AddSample pushes a value into one series.
 * Update, meant to run once per frame, advances all series together when the update interval
 * elapses or any sample has arrived, and pads any series that got no sample with a zero so the
 * series stay aligned. Init must run before any other call, since it creates the data sets.
 * DrawGraph finds the largest value across the sets and passes it, with the sets, to DebugGraph's
 * outline, legend and line drawing.
 */
using UnityEngine;

namespace Rugs.XNet.Unity.UI
{
  public class DebugScrollingGraph
  {
    #region Public Methods
    public DebugScrollingGraph()
    { }

    /// <summary>
    /// size must be at least 1, since AddSample and DataSet.Update index buffer.Length - 1. An
    /// updateRate of 0 makes the timer expire every frame.
    /// </summary>
    public void Init(int size, float updateRate = 0.0f, int dataSets = 1)
    {
      bufferSize = size;
      updateRateOrig = updateRate;

      dataSetList = new DataSet[dataSets];

      for( int i = 0; i < dataSets; ++i )
      {
        dataSetList[i] = new DataSet();
        dataSetList[i].Init(size);
      }

      Clear();
    }

    public void Clear()
    {
      for (int i = 0; i < dataSetList.Length; ++i)
      {
        dataSetList[i].Clear();
      }
    }

    public void Update()
    {
      // If no new data, but update rate reached -
      // update anyway
      updateRateCur -= Time.deltaTime;
      if( updateRateCur <= 0.0f || sampleAdded )
      {
        // On expiry the overshoot carries over: a rate of 0.5 with the timer at -0.1 gives 0.4.
        // When only a sample triggered the update, the timer restarts at the full rate.
        // updateRateCur starts at 0, so the first Update always fires.
        updateRateCur = updateRateCur <= 0.0f ? updateRateCur + updateRateOrig : updateRateOrig;

        for(int i = 0; i < dataSetList.Length; ++i)
        {
          dataSetList[i].Update();
        }
      }

      sampleAdded = false;
    }

    /// <summary>
    /// dataSetIndex is not range-checked, so an index outside the sets created by Init throws.
    /// </summary>
    public void AddSample(float data, int dataSetIndex=0)
    {
      dataSetList[dataSetIndex].AddSample(data);

      sampleAdded = true;
    }

    public void SetIndentifiers(string name, Color col, int dataSetIndex = 0)
    {
      SetKey(name, dataSetIndex);
      SetColour(col, dataSetIndex);
    }

    public void SetKey(string name, int dataSetIndex = 0)
    {
      dataSetList[dataSetIndex].SetName( name );
    }

    public void SetColour(Color col, int dataSetIndex = 0)
    {
      dataSetList[dataSetIndex].SetColor( col );
    }

    public void DrawGraph(string name, float x, float y, float w, float h, bool normals=false)
    {
      // With no data sets, dataMax stays float.MinValue.
      float dataMax = float.MinValue;

      for (var i = 0; i < dataSetList.Length; ++i)
      {
        dataMax = System.Math.Max(dataMax, dataSetList[i].GetMax());
      }

      DebugGraph.DrawGraphOutline(name, x, y, w, h, dataMax, normals);
      DebugGraph.DrawGraphLegend(x, y, w, h, dataSetList);
      DebugGraph.DrawGraphLines(x, y, w, h, dataSetList, bufferSize, dataMax, normals);
    }
    #endregion Public Methods
    
    public class DataSet
    {
      public DataSet()
      { }

      public void Init(int size)
      {
        buffer = new float[size];

        Clear();
      }

      public void Clear()
      {
        for (int i = 0, bufferLen = buffer.Length; i < bufferLen; ++i)
        {
          buffer[i] = 0.0f;
        }
      }

      public void Update()
      {
        // A set that got a sample this step was already shifted by AddSample, so only idle sets
        // shift in a zero here.
        if (!sampleAdded)
        {
          System.Array.Copy(buffer, 1, buffer, 0, buffer.Length - 1);

          buffer[buffer.Length - 1] = 0.0f;
        }

        sampleAdded = false;
      }

      public void AddSample(float data)
      {
        // Each call shifts the buffer by one, so several samples in one frame each take their own
        // column.
        System.Array.Copy(buffer, 1, buffer, 0, buffer.Length - 1);

        buffer[buffer.Length - 1] = data;

        sampleAdded = true;
      }

      public float GetSample(int index)
      {
        return buffer[index];
      }

      public float GetMax()
      {
        float res = float.MinValue;

        for( int i = 0; i < buffer.Length; ++i )
        {
          res = System.Math.Max(res, buffer[i]);
        }

        return res;
      }

      public void SetColor(Color col)
      {
        colour = col;
      }

      public Color GetColor()
      {
        return colour;
      }

      public void SetName(string name)
      {
        key = name;
      }

      public string GetName()
      {
        return key;
      }

      #region Private variables
      private float[] buffer;

      private bool sampleAdded = false;

      private Color colour = Color.red;
      private string key = string.Empty;
      #endregion Private variables
    } // End of class DataSet

    #region Private variables
    private DataSet[] dataSetList;

    private float updateRateOrig;
    private float updateRateCur;

    private int bufferSize;

    private bool sampleAdded = false;
    #endregion Private variables
  } // End of class DebugScrollingGraph
} // End of Rugs.XNet.Unity.UI
