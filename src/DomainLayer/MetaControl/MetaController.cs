/*
 * Validates local metadata against remote metadata in three chained levels: estates, then each
 * estate's tour descriptions, then each description's tour data. Each level is a ReactiveCommand
 * handler. It loads the local and remote copies, pairs them, and validates the pairs through
 * ValidationController. It then executes the next level's command with every result, so one
 * ValidatePortfolio call fans out into per-item work. Estates and tours that are not deleted fill
 * the injected tour data container, and every result's new and legacy content lists are re-emitted
 * to subscribers. SetupPortfolioValidationPipeline must run before ValidatePortfolio, since only
 * it attaches the handlers.
 */
using System;
using System.Collections.Generic;
using DataAccessLayer;
using static DataAccessLayer.RequestDescription;
using DomainLayer.DirectAssetAccessor;
using DomainLayer.MetaControl.DataTypes;
using DomainLayer.MetaControl.DataValidation;
using UniRx;
using UnityEngine;
using Zenject;

namespace DomainLayer.MetaControl
{
    public class MetaController : IContentChangingNotificator
    {
        private readonly ReactiveCommand<IEnumerable<string>> newContent = new ReactiveCommand<IEnumerable<string>>();
        private readonly ReactiveCommand<IEnumerable<string>> legacyContent = new ReactiveCommand<IEnumerable<string>>();
        /// <summary>
        /// Each stage forwards the content lists of every validation result here, so subscribers
        /// get one emission per validated estate, per description and per tour data step.
        /// </summary>
        public IObservable<IEnumerable<string>> NewContentNotification => newContent;
        public IObservable<IEnumerable<string>> LegacyContentNotification => legacyContent;

        public readonly ReactiveCommand validation = new ReactiveCommand();

        private ReactiveCommand<DataValidatorResult<Estate>> estateValidated =
            new ReactiveCommand<DataValidatorResult<Estate>>();

        private ReactiveCommand<DataValidatorResult<TourDescription>> tourDescriptionValidated =
            new ReactiveCommand<DataValidatorResult<TourDescription>>();

        private ReactiveCommand<DataValidatorResult<TourData>> tourDataValidated =
            new ReactiveCommand<DataValidatorResult<TourData>>();
        
        private ReactiveCommand<Tour> tourConstructed = new ReactiveCommand<Tour>();
        private ReactiveCollection<Estate> estates;
        private ReactiveCollection<Estate> toursDescriptions;

        private ReactiveCommand validationDone = new ReactiveCommand();
        
        [Inject] private ValidationController validationCtrl;
        [Inject] private IMetaAccessor metaAccess;
        [Inject] private ITourDataContainer tourDataContainer;

        [Inject]
        public void Constructor()
        {
        }
        
        /// <summary>
        /// Executing the command has no effect unless SetupPortfolioValidationPipeline has already
        /// subscribed its handlers.
        /// </summary>
        public void ValidatePortfolio()
        {
            validation.Execute();
        }
        
        /// <summary>
        /// Calling this more than once attaches another set of handlers, so every stage would then
        /// run once per set on each ValidatePortfolio.
        /// </summary>
        public void SetupPortfolioValidationPipeline()
        {
            // Counts items still awaiting their final step and is shared by all the closures below
            // and across runs. Estate pairs add to it and each estate result subtracts one. Each
            // estate's description pairs add to it and each finished tour data step subtracts one.
            // For 2 estates with 3 and 1 descriptions: 2, then 2−1+3=4, then 4−1+1=4, then four
            // tour data steps bring it to 0 and fire validationDone.
            int commonMetaCount = 0;

            validation.Subscribe(async unit =>
            {
                var estateList = await metaAccess.GetEstates(true, ForceDirective.Local);
                var estateServer = await metaAccess.GetEstates(true, ForceDirective.Remote);

                // The stage goes on if either copy loaded, so one side's Asset may stand for a
                // failed load. A server that can't be reached says nothing of what it holds, so
                // the local copy stands for it rather than being taken as deleted.
                var bothSuccess = estateList.Success || estateServer.Success;
                if (bothSuccess)
                {
                    var estatesPairs = MetaPairsConstructor.Construct(estateList.Asset, Unreached(estateServer) ? estateList.Asset : estateServer.Asset);
                    // With no pairs this handler stops, nothing is added to commonMetaCount, and
                    // validationDone does not fire for this run.
                    if (estatesPairs.Count == 0)
                    {
                        Debug.Log("Нет пар");
                        return;
                    }

                    commonMetaCount += estatesPairs.Count;
                    var progress = new Progress<int>();

                    validationCtrl.Validate(estatesPairs, true, progress)
                        .Subscribe(result => estateValidated.Execute(result));
                }
            });

            estateValidated.Subscribe(async estateResult =>
            {
                var estate = estateResult.data;

                --commonMetaCount;
                
                // A deleted estate is left out of PublicEstates, but its tour descriptions are
                // still loaded and validated below.
                if(estateResult.status != Status.Delete)
                    tourDataContainer.PublicEstates.Add(estate);
                
                newContent.Execute(estateResult.newContent);
                legacyContent.Execute(estateResult.legacyContent);
                
                var toursDescriptionsList = await metaAccess.GetToursDescriptions(true, $"{estate.id}", ForceDirective.Local);
                var descriptionsServer = await metaAccess.GetToursDescriptions(true, $"{estate.id}", ForceDirective.Remote);

                var bothSuccess = toursDescriptionsList.Success || descriptionsServer.Success;
                if (bothSuccess)
                {
                    var descriptionsPairs = MetaPairsConstructor.Construct(toursDescriptionsList.Asset, Unreached(descriptionsServer) ? toursDescriptionsList.Asset : descriptionsServer.Asset);
                    if (descriptionsPairs.Count == 0)
                    {
                        Debug.Log("Нет пар");
                        return;
                    }
                    
                    commonMetaCount += descriptionsPairs.Count;
                    var progress = new Progress<int>();

                    validationCtrl.Validate(descriptionsPairs, true, progress)
                        .Select(result =>
                        {
                            // Stamps the id of the estate whose descriptions were requested onto
                            // each validated description before it moves to the next stage.
                            result.data.estateId = estate.id;
                            return result;
                        })
                        .Subscribe(result => tourDescriptionValidated.Execute(result));
                }
            });

            tourDescriptionValidated.Subscribe(async tourDescResult =>
            {
                var tourDescription = tourDescResult.data;
                
                newContent.Execute(tourDescResult.newContent);
                legacyContent.Execute(tourDescResult.legacyContent);
                
                var tourDataList = await metaAccess.GetToursData(tourDescription.id.ToString(), ForceDirective.Local);
                var dataServer = await metaAccess.GetToursData(tourDescription.id.ToString(), ForceDirective.Remote);
                
                var bothSuccess = tourDataList.Success || dataServer.Success;
                if (bothSuccess)
                {
                    var dataPairs = MetaPairsConstructor.Construct(tourDataList.Asset, Unreached(dataServer) ? tourDataList.Asset : dataServer.Asset);
                    if (dataPairs.Count == 0)
                    {
                        Debug.Log("Нет пар");
                        return;
                    }

                    // Awaiting the observable waits until every tour data pair is validated and
                    // yields only the last result. So one Tour is built per description even when
                    // several data pairs exist.
                    var tourDataValidationHandle = await validationCtrl.Validate(dataPairs, true, null);
                    newContent.Execute(tourDataValidationHandle.newContent);
                    legacyContent.Execute(tourDataValidationHandle.legacyContent);
                    
                    // This decrement runs only when tour data loaded and formed pairs; the earlier
                    // returns leave their share of the counter in place.
                    --commonMetaCount;

                    if(tourDataValidationHandle.status != Status.Delete)
                        tourDataContainer.PublicTours.Add(new Tour
                        {
                            description = tourDescription,
                            data = tourDataValidationHandle.data
                        });
                    
                    if (commonMetaCount == 0)
                        validationDone.Execute();
                }
            });

            validationDone.Subscribe(unit =>
            {
                Debug.Log("Всё!");
            });
        }

        /// <summary>
        /// Only a network error counts as unreached; a remote load that fails with any other code
        /// still passes its own Asset to the pairing.
        /// </summary>
        private static bool Unreached<T>(AssetAccessResult<T> server) => server.StatusCode == Code.UWRNetworkError;

        public MetaController()
        {
        }
    }
}
