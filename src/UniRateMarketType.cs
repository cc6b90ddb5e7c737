/*
 * Enum naming two app store markets, Google Play and the Amazon Appstore.
 */
using UnityEngine;


public enum UniRateMarketType
{
	GooglePlay,
	AmazonAppstore
}
