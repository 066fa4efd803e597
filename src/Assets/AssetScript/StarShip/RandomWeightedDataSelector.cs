using UnityEngine;

public class RandomWeightedDataSelector
{
    public interface WeightedDataSet {
        uint GetWeight();
        object GetData();
    }

    private WeightedDataSet[] weightedDataList;

    //this array is used to store the number of each list item in the weighted data list
    private uint[] currentWeights;

    public RandomWeightedDataSelector() { }

    //establishes the number and number of items in the weighted data selector
    //works off global weight, not local per list (i.e. don't mix and match unnecessarily)
    public void Init(WeightedDataSet[] weightedData)
    {
        if (currentWeights == null)
        {
            weightedDataList = weightedData;
            currentWeights = new uint[weightedData.Length];
            for (int i = 0; i < currentWeights.Length; ++i)
            {
                currentWeights[i] = 0;
            }
        }
    }

    public object PickRandomData()
    {
        uint totalCount = 0;
        for(int i=0;i<currentWeights.Length;++i)
        {
            totalCount += currentWeights[i];
        }

        if(totalCount == 0)
        {
            for (int i = 0; i < currentWeights.Length; ++i)
            {
                totalCount += weightedDataList[i].GetWeight();
                currentWeights[i] = weightedDataList[i].GetWeight();
            }
        }

        int rand = (int)Random.Range(0.0f, totalCount);

        uint totalCount2 = 0;
        for (int i = 0; i < currentWeights.Length; ++i)
        {
            if (rand >= totalCount2 && rand < totalCount2+ currentWeights[i])
            {
                --currentWeights[i];
                return weightedDataList[i].GetData();
            }
            totalCount2 += currentWeights[i];
        }
        return null;
    }
}
